// Does the host's part and no more: starts the mesh module, gives it a document and entities, prints a line a result and ends it.
using System;
using System.IO;
using TopSolid.Kernel.DB.D3.Meshes;
using TopSolid.Kernel.DB.Documents;
using TopSolid.Kernel.G.D3;
using TopSolid.Kernel.G.D3.Meshes;
using TopSolid.Kernel.GR.Displays;
using TopSolid.Kernel.SX.Drawing;
using TopSolid.Kernel.SX.IO;

// The session brackets all the mesh-module work below: it is started before the first entity is
// made and ended after the last line is printed.
Session.Start();
Console.WriteLine("Session started");

Document document = new Document();
// Entity 1 is the source: it holds a mesh and an explicit red colour, which both its own display
// and its occurrence's display show.
MeshEntity source = new MeshEntity(document, 1) { Geometry = new Mesh(), ExplicitColor = new Color("red") };
Display display = source.MakeNewDisplay();
Console.WriteLine($"Display: colour {display.DefaultColor.Name}, layer '{display.DefaultLayer.Name}', transparency {display.DefaultTransparency.Value}");

// This entity has no mesh, and the tests expect MakeNewDisplay to return null for it, so this line
// prints False.
Console.WriteLine($"Entity without a mesh gives a display: {new MeshEntity(document, 2).MakeNewDisplay() != null}");

// Passing true makes the occurrence dependent on entity 1. It sets no colour of its own, so its
// display takes red from the source.
MeshEntity occurrence = (MeshEntity)source.MakeOccurrence(document, 3, true);
display = occurrence.MakeNewDisplay();
Console.WriteLine($"Occurrence of entity {occurrence.OccurrenceInfo.Source.Id}: colour {display.DefaultColor.Name}, transparency {display.DefaultTransparency.Value}");

// The source mesh and the placement are replaced before UpdateOccurrence, and undo management is
// switched on first. Per the tests, the relink is counted only for an undo-managed entity, so the
// change count becomes 1.
source.Geometry = new Mesh();
occurrence.IsUndoManaged = true;
occurrence.OccurrenceInfo.Transform = new Transform();
occurrence.UpdateOccurrence();
Console.WriteLine($"After update: follows the new source mesh {occurrence.Geometry.SourceMesh == source.Geometry}, and placement {occurrence.Geometry.SourceTransform == occurrence.OccurrenceInfo.Transform}; undo changes {document.UndoManager.ChangeCount}");

// The copy gets its own occurrence info, whose Owner is the copy, while both still point at the
// same source mesh.
MeshEntity copy = (MeshEntity)occurrence.Clone(document, 4);
Console.WriteLine($"Copy: owns its occurrence info {copy.OccurrenceInfo.Owner == copy}, same source geometry {copy.SourceGeometry == occurrence.SourceGeometry}");

MemoryStream stream = new MemoryStream();
occurrence.OccurrenceInfo.Write(new Writer(stream));
// The stream must be rewound after writing. Otherwise the reader starts at the end, and
// ReadBoolean throws EndOfStreamException.
stream.Position = 0;
Console.WriteLine($"Read back: IsDependent {new MeshEntityOccurrenceInfo(new Reader(stream), copy).IsDependent}");

try
{
	// Entity 1 is not an occurrence, so reading SourceGeometry throws, with the message "The mesh
	// has no source geometry." expected by the tests.
	_ = source.SourceGeometry;
}
catch (Exception exception)
{
	Console.WriteLine($"Source geometry of a plain entity: {exception.Message}");
}

Session.End();
Console.WriteLine("Session ended");
