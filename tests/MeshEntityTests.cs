/*
 * Unit tests for MeshEntity, run against the stub kernel. xUnit builds a fresh instance per test,
 * so each test gets a new document with a zero undo count and a source entity whose mesh has an
 * explicit colour, layer and 0.5 transparency. Most tests derive a dependent occurrence of it with
 * id 2. The Jobs region checks displays, cloning, occurrence linking, updating and serialising the
 * occurrence info. The Rules region checks preconditions: a display needs a mesh, SourceGeometry
 * needs an occurrence with a source, and undo records a relink only for undo-managed entities.
 */
using System;
using System.IO;
using TopSolid.Kernel.DB.D3.Entities;
using TopSolid.Kernel.DB.Documents;
using TopSolid.Kernel.G;
using TopSolid.Kernel.G.D3;
using TopSolid.Kernel.G.D3.Meshes;
using TopSolid.Kernel.GR.Attributes;
using TopSolid.Kernel.GR.Displays;
using TopSolid.Kernel.SX.Drawing;
using TopSolid.Kernel.SX.IO;
using TopSolid.Kernel.TX.Items;
using Xunit;

namespace TopSolid.Kernel.DB.D3.Meshes.Tests
{
	public class MeshEntityTests
	{
		/// <summary>
		/// A non-mesh geometry, used to show that the mesh-typed Geometry property reads null when
		/// the base property holds something else.
		/// </summary>
		class OtherGeometry : IGeometry
		{
		}

		readonly Document document = new Document();
		readonly MeshEntity source;

		public MeshEntityTests()
		{
			source = new MeshEntity(document, 1) { Geometry = new Mesh(), ExplicitColor = new Color("red"), ExplicitLayer = new Layer("parts"), ExplicitTransparency = new Transparency(0.5) };
		}

		/// <summary>
		/// Passing true makes the occurrence dependent. Other tests use ids 3 and 4 for their extra
		/// entities.
		/// </summary>
		MeshEntity MakeOccurrence() => (MeshEntity)source.MakeOccurrence(document, 2, true);

		#region Jobs

		[Fact]
		public void NewEntityIsOpaqueAndHoldsOnlyAMesh()
		{
			MeshEntity entity = new MeshEntity(document, 3);
			Assert.True(entity.IsTransparencyModifiable);
			Assert.Same(Transparency.Opaque, entity.ExplicitTransparency);
			Mesh mesh = new Mesh();
			entity.Geometry = mesh;
			Assert.Same(mesh, entity.Geometry);
			((GeometricEntity)entity).Geometry = new OtherGeometry();
			Assert.Null(entity.Geometry);
		}

		[Fact]
		public void DisplayShowsTheImplicitAttributes()
		{
			Display display = source.MakeNewDisplay();
			// The display returned is the one stored on the mesh, so Geometry.Display gives the
			// same object afterwards.
			Assert.Same(source.Geometry.Display, display);
			Assert.Same(source.ExplicitColor, display.DefaultColor);
			Assert.Same(source.ExplicitLayer, display.DefaultLayer);
			Assert.Same(source.ExplicitTransparency, display.DefaultTransparency);
		}

		[Fact]
		public void CloneKeepsTheMeshAndGivesAnOccurrenceItsOwnInfo()
		{
			Document other = new Document();
			MeshEntity copy = Assert.IsType<MeshEntity>(source.Clone(other, 3));
			Assert.Same(other, copy.Document);
			Assert.Same(source.Geometry, copy.Geometry);

			MeshEntity occurrence = MakeOccurrence();
			MeshEntity occurrenceCopy = (MeshEntity)occurrence.Clone(document, 4);
			// Cloning an occurrence clones its info too: the copy's info is a new object owned by
			// the copy, but its Source is still entity 1.
			Assert.NotSame(occurrence.OccurrenceInfo, occurrenceCopy.OccurrenceInfo);
			Assert.Same(occurrenceCopy, occurrenceCopy.OccurrenceInfo.Owner);
			Assert.Same(source, occurrenceCopy.OccurrenceInfo.Source);
		}

		[Fact]
		public void OccurrenceLinksToItsSourceAndShowsItsAttributes()
		{
			MeshEntity occurrence = MakeOccurrence();
			Assert.Same(source, occurrence.OccurrenceInfo.Source);
			Assert.True(occurrence.OccurrenceInfo.IsDependent);
			// The occurrence holds a new mesh whose SourceMesh is the source entity's mesh.
			Assert.Same(source.Geometry, occurrence.Geometry.SourceMesh);

			Display display = occurrence.MakeNewDisplay();
			// The occurrence sets no attributes of its own, so its display falls back to the
			// source's explicit ones.
			Assert.Same(source.ExplicitColor, display.DefaultColor);
			Assert.Same(source.ExplicitTransparency, display.DefaultTransparency);
		}

		[Fact]
		public void UpdateOccurrenceFollowsTheNewSourceMeshAndPlacement()
		{
			MeshEntity occurrence = MakeOccurrence();
			// Both the source mesh and the placement change first; a single UpdateOccurrence call
			// must then pick up both.
			source.Geometry = new Mesh();
			Transform placement = new Transform();
			occurrence.OccurrenceInfo.Transform = placement;

			occurrence.UpdateOccurrence();

			Assert.Same(source.Geometry, occurrence.Geometry.SourceMesh);
			Assert.Same(placement, occurrence.Geometry.SourceTransform);
		}

		[Fact]
		public void SourceGeometryIsTheSourceMesh()
		{
			MeshEntity occurrence = MakeOccurrence();
			Assert.Same(source.Geometry, occurrence.SourceGeometry);
			Assert.Same(source.Geometry, occurrence.GetSourceGeometry(occurrence.Geometry));
		}

		[Fact]
		public void OccurrenceInfoRoundTripsIsDependent()
		{
			MemoryStream stream = new MemoryStream();
			MakeOccurrence().OccurrenceInfo.Write(new Writer(stream));
			stream.Position = 0;
			// A null owner is accepted here; only the IsDependent flag, true, is checked after the
			// read.
			Assert.True(new MeshEntityOccurrenceInfo(new Reader(stream), null).IsDependent);
		}

		#endregion

		#region Rules

		[Fact]
		public void MakeNewDisplayNeedsAMeshAndKeysAChildByItsParent()
		{
			Assert.Null(new MeshEntity(document, 3).MakeNewDisplay());
			// A top-level entity's display is keyed by the preview operation key. The child below,
			// whose parent is entity 1, gets a key holding that parent's id, [1].
			Assert.Same(ItemOperationKey.PreviewKey, source.MakeNewDisplay().MonikerKey.OperationKey);

			MeshEntity child = new MeshEntity(document, 4) { Geometry = new Mesh(), Parent = source };
			Assert.Equal(new[] { source.Id }, child.MakeNewDisplay().MonikerKey.OperationKey.Ids);
		}

		[Fact]
		public void SourceGeometryNeedsAnOccurrenceAndASource()
		{
			Exception exception = Assert.Throws<Exception>(() => source.SourceGeometry);
			Assert.Equal("The mesh has no source geometry.", exception.Message);
			// On a plain entity, UpdateSourceGeometry does not throw and leaves SourceMesh null.
			source.UpdateSourceGeometry();
			Assert.Null(source.Geometry.SourceMesh);

			MeshEntity occurrence = MakeOccurrence();
			// With its source cleared, GetSourceGeometry returns null instead of throwing.
			occurrence.OccurrenceInfo.Source = null;
			Assert.Null(occurrence.GetSourceGeometry(occurrence.Geometry));
		}

		[Fact]
		public void UndoRecordsTheRelinkOnlyWhenUndoManaged()
		{
			MeshEntity occurrence = MakeOccurrence();
			occurrence.UpdateSourceGeometry();
			// The first relink happens while the entity is not undo-managed, so nothing is
			// recorded; after IsUndoManaged is set, exactly one change is counted.
			Assert.Equal(0, document.UndoManager.ChangeCount);

			occurrence.IsUndoManaged = true;
			occurrence.UpdateSourceGeometry();
			Assert.Equal(1, document.UndoManager.ChangeCount);
		}

		#endregion
	}
}
