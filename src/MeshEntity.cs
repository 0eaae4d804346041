using System;
using System.Runtime.InteropServices;
using TopSolid.Kernel.DB.Documents;
using TopSolid.Kernel.DB.D3.Entities;
using TopSolid.Kernel.DB.Elements;
using TopSolid.Kernel.DB.Entities;
using TopSolid.Kernel.G;
using TopSolid.Kernel.G.D3;
using TopSolid.Kernel.G.D3.Meshes;
using TopSolid.Kernel.GR;
using TopSolid.Kernel.GR.Displays;
using TopSolid.Kernel.SX;
using TopSolid.Kernel.SX.Drawing;
using TopSolid.Kernel.SX.IO;
using TopSolid.Kernel.TX.Items;
using TopSolid.Kernel.TX.Undo;

namespace TopSolid.Kernel.DB.D3.Meshes
{
	/// <summary>
	/// The mesh entity class.
	/// </summary>
	[Guid("8DF929E1-FA97-45C7-96B0-68E9FA640450")]
	public class MeshEntity : GeometricEntity, IOccurrenceGeometryOwner
	{
		#region Constructors

		/// <summary>
		/// Constructor extending <see cref="GeometricEntity.GeometricEntity(Document,Int32)"/>.
		/// </summary>
		public MeshEntity(Document inDocument, int inId) :
			base(inDocument, inId)
		{
			// A new entity starts opaque but allows its transparency to be changed later.
			IsTransparencyModifiable = true;
			ExplicitTransparency = Transparency.Opaque;
		}

		/// <summary>
		/// The serialization constructor.
		/// </summary>
		protected MeshEntity(IReader inReader, Object inDocument) :
			base(inReader, inDocument)
		{
		}

		/// <summary>
		/// Copy constructor extending <see cref="GeometricEntity.GeometricEntity(GeometricEntity,Document,Int32)"/>.
		/// </summary>
		protected MeshEntity(MeshEntity inOriginal, Document inDocument, int inId) :
			base(inOriginal, inDocument, inId)
		{
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the geometry associated to this entity.
		/// </summary>
		public new Mesh Geometry
		{
			// This returns null when the base geometry is not a Mesh.
			get => base.Geometry as Mesh;
			set => base.Geometry = value;
		}

		/// <summary>
		/// Gets or sets the entity occurrence info.
		/// </summary>
		public new MeshEntityOccurrenceInfo OccurrenceInfo
		{
			get => base.OccurrenceInfo as MeshEntityOccurrenceInfo;
			set => base.OccurrenceInfo = value;
		}

		/// <summary>
		/// Gets a value indicating whether an occurrence of this entity allows display.
		/// The value of this property is currently always true.
		/// </summary>
		protected virtual bool AllowsOccurrenceDisplay => true;

		#endregion

		#region Methods

		public override Element Clone(Document inDocument, int inId)
		{
			return new MeshEntity(this, inDocument, inId);
		}

		public override Display MakeNewDisplay()
		{
			// Without geometry there is nothing to show, so no display is built and callers
			// receive null.
			if (Geometry == null)
				return null;

			// A child entity gets a moniker keyed by its parent's id, while an entity without a
			// parent falls back to the preview key.
			ItemMonikerKey itemMonikerKey = new ItemMonikerKey(HasParent ? new ItemOperationKey(new int[] { Parent.Id }) : ItemOperationKey.PreviewKey);
			Geometry.MakeDisplay(this, Document.DisplayOptions, itemMonikerKey, AllowsOccurrenceDisplay);

			Display display = Geometry.Display;
			if (display != null)
			{
				// The display takes implicit values, so a colour, layer or transparency inherited
				// from the document applies when nothing explicit is set.
				display.DefaultColor = ImplicitColor;
				display.DefaultLayer = ImplicitLayer;
				display.DefaultTransparency = ImplicitTransparency;
			}
			return display;
		}

		public override Entity MakeOccurrence(Document inDocument, int inId, bool inIsSourceDependent)
		{
			MeshEntity meshEntity = new MeshEntity(inDocument, inId);

			// An occurrence clears the explicit attributes that its constructor set, so its
			// colour, transparency and layer come through as implicit values instead of
			// staying opaque.
			meshEntity.ExplicitColor = Color.Empty;
			meshEntity.ExplicitTransparency = Transparency.Empty;
			meshEntity.ExplicitLayer = TopSolid.Kernel.GR.Attributes.Layer.Empty;

			// The occurrence info is set before the geometry, since the occurrence geometry is
			// built with the new entity as its owner.
			meshEntity.OccurrenceInfo = new MeshEntityOccurrenceInfo(meshEntity, this, inIsSourceDependent, Transform.Identity);
			meshEntity.Geometry = Geometry.MakeOccurrence(meshEntity, Transform.Identity, LevelKey.MakeNextLevelKey());
			return meshEntity;
		}

		public override void UpdateOccurrence()
		{
			base.UpdateOccurrence();

			// The base update runs first so the source and transform are current before the
			// geometry and display are refreshed from them.
			UpdateGeometryAndDisplaySource();
		}

		#endregion

		#region Source geometry methods

		/// <summary>
		/// Indicates whether or not this entity occurrence has a source geometry.
		/// </summary>
		public bool HasSourceGeometry => IsOccurrence;

		/// <summary>
		/// Gets the geometry of the occurrence source.
		/// </summary>
		public IGeometry SourceGeometry
		{
			get
			{
				if (!IsOccurrence)
					throw new Exception("The mesh has no source geometry.");

				// Unlike GetSourceGeometry, this does not check for a missing source, so a null
				// source raises an exception here instead of returning null.
				return OccurrenceInfo.Source.Geometry;
			}
		}

		/// <summary>
		/// Gets the geometry of the occurrence source based on the occurrence geometry.
		/// </summary>
		/// <param name="inOccurrenceGeometry">Occurrence geometry.</param>
		public IGeometry GetSourceGeometry(IGeometry inOccurrenceGeometry)
		{
			if (!IsOccurrence)
				throw new Exception("The mesh has no source geometry.");

			// The occurrence geometry argument is ignored, and a missing source gives null rather
			// than an exception.
			return OccurrenceInfo.Source == null ? null : OccurrenceInfo.Source.Geometry;
		}

		/// <summary>
		/// Update the entity occurrence source geometry.
		/// </summary>
		public void UpdateSourceGeometry()
		{
			if (!IsOccurrence)
				return;

			// Changes are recorded in the document's undo manager only when this entity is undo
			// managed.
			UndoManager undoManager = IsUndoManaged
				? Document.UndoManager
				: null;

			// The cast assumes that the source of a mesh occurrence always holds a Mesh.
			Geometry.SetSourceMesh((Mesh)SourceGeometry, undoManager);
		}

		#endregion
	}
}
