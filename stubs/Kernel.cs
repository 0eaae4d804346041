// Stand-in for the host CAD kernel, which no registry serves: only what the mesh module calls, plain, so that it builds and runs.
using System;
using System.IO;
using TopSolid.Kernel.DB.D3.Entities;
using TopSolid.Kernel.DB.Documents;
using TopSolid.Kernel.DB.Elements;
using TopSolid.Kernel.DB.Entities;
using TopSolid.Kernel.G;
using TopSolid.Kernel.G.D3;
using TopSolid.Kernel.G.D3.Meshes;
using TopSolid.Kernel.GR.Attributes;
using TopSolid.Kernel.GR.Displays;
using TopSolid.Kernel.SX.Drawing;
using TopSolid.Kernel.SX.IO;
using TopSolid.Kernel.TX.Items;
using TopSolid.Kernel.TX.Undo;

namespace TopSolid.Kernel.DB.Documents
{
	public class Document
	{
		public DisplayOptions DisplayOptions { get; } = new DisplayOptions();
		public UndoManager UndoManager { get; } = new UndoManager();
	}
}

namespace TopSolid.Kernel.DB.Elements
{
	public abstract class Element(Document inDocument, int inId)
	{
		public Document Document { get; } = inDocument;
		public int Id { get; } = inId;
		public Element Parent { get; set; }
		public bool HasParent => Parent != null;
		public bool IsUndoManaged { get; set; }
		public abstract Element Clone(Document inDocument, int inId);
	}
}

namespace TopSolid.Kernel.DB.Entities
{
	public abstract class Entity(Document inDocument, int inId) : Element(inDocument, inId)
	{
		public EntityOccurrenceInfo OccurrenceInfo { get; set; }
		public bool IsOccurrence => OccurrenceInfo != null;
		public abstract Entity MakeOccurrence(Document inDocument, int inId, bool inIsSourceDependent);
	}

	public abstract class EntityOccurrenceInfo
	{
		protected EntityOccurrenceInfo(Entity inOwner, Entity inSource, bool inIsDependent)
		{
			Owner = inOwner;
			Source = inSource;
			IsDependent = inIsDependent;
		}

		protected EntityOccurrenceInfo(IReader inReader, object inOwner)
		{
			Owner = inOwner as Entity;
			IsDependent = inReader.ReadBoolean();
		}

		public Entity Owner { get; set; }
		public Entity Source { get; set; }
		public bool IsDependent { get; }
		public EntityOccurrenceInfo SourceOccurrenceInfo => Source?.OccurrenceInfo;
		public abstract EntityOccurrenceInfo Clone(Entity inOwner);
		public virtual void Write(IWriter inWriter) => inWriter.Write(IsDependent);
	}
}

namespace TopSolid.Kernel.DB.D3.Entities
{
	public interface IOccurrenceGeometryOwner
	{
		bool HasSourceGeometry { get; }
		void UpdateSourceGeometry();
	}

	public abstract class GeometricEntity : Entity
	{
		protected GeometricEntity(Document inDocument, int inId) : base(inDocument, inId)
		{
		}

		protected GeometricEntity(IReader inReader, object inDocument) : base(inDocument as Document, 0)
		{
		}

		protected GeometricEntity(GeometricEntity inOriginal, Document inDocument, int inId) : base(inDocument, inId)
		{
			IsTransparencyModifiable = inOriginal.IsTransparencyModifiable;
			ExplicitColor = inOriginal.ExplicitColor;
			ExplicitTransparency = inOriginal.ExplicitTransparency;
			ExplicitLayer = inOriginal.ExplicitLayer;
			Geometry = inOriginal.Geometry;
			OccurrenceInfo = inOriginal.OccurrenceInfo?.Clone(this);
		}

		public IGeometry Geometry { get; set; }
		public LevelKey LevelKey { get; } = new LevelKey(0);
		public bool IsTransparencyModifiable { get; set; }
		public Color ExplicitColor { get; set; } = Color.Empty;
		public Transparency ExplicitTransparency { get; set; } = Transparency.Empty;
		public Layer ExplicitLayer { get; set; } = Layer.Empty;
		public Color ImplicitColor => Implicit(ExplicitColor, Color.Empty, inSource => inSource.ImplicitColor);
		public Transparency ImplicitTransparency => Implicit(ExplicitTransparency, Transparency.Empty, inSource => inSource.ImplicitTransparency);
		public Layer ImplicitLayer => Implicit(ExplicitLayer, Layer.Empty, inSource => inSource.ImplicitLayer);

		public abstract Display MakeNewDisplay();

		public virtual void UpdateOccurrence() => (OccurrenceInfo as GeometricEntityOccurrenceInfo)?.UpdateOccurrenceGeometrySourceTransform();

		protected void UpdateGeometryAndDisplaySource()
		{
			if (this is IOccurrenceGeometryOwner owner && owner.HasSourceGeometry)
				owner.UpdateSourceGeometry();
			MakeNewDisplay();
		}

		T Implicit<T>(T inExplicit, T inEmpty, Func<GeometricEntity, T> inOfSource) where T : class =>
			inExplicit != inEmpty ? inExplicit : OccurrenceInfo?.Source is GeometricEntity source ? inOfSource(source) : inEmpty;
	}

	public abstract class GeometricEntityOccurrenceInfo : EntityOccurrenceInfo
	{
		protected GeometricEntityOccurrenceInfo(Entity inOwner, Entity inSource, bool inIsDependent, Transform inTransform) : base(inOwner, inSource, inIsDependent)
		{
			Transform = inTransform;
		}

		protected GeometricEntityOccurrenceInfo(IReader inReader, object inOwner) : base(inReader, inOwner)
		{
		}

		protected GeometricEntityOccurrenceInfo(GeometricEntityOccurrenceInfo inOriginal, Entity inOwner) : this(inOwner, inOriginal.Source, inOriginal.IsDependent, inOriginal.Transform)
		{
			SourceTransform = inOriginal.SourceTransform;
		}

		public Transform Transform { get; set; }
		public Transform SourceTransform { get; private set; }

		protected internal virtual void UpdateOccurrenceGeometrySourceTransform() => SourceTransform = Transform;
	}
}

namespace TopSolid.Kernel.G
{
	public interface IGeometry
	{
	}

	public class LevelKey(int inLevel)
	{
		public LevelKey MakeNextLevelKey() => new LevelKey(inLevel + 1);
	}
}

namespace TopSolid.Kernel.G.D3
{
	public class Transform
	{
		public static readonly Transform Identity = new Transform();
	}
}

namespace TopSolid.Kernel.G.D3.Meshes
{
	public class Mesh : IGeometry
	{
		public Display Display { get; private set; }
		public Mesh SourceMesh { get; private set; }
		public Transform SourceTransform { get; set; }

		public void MakeDisplay(object inOwner, DisplayOptions inOptions, ItemMonikerKey inMonikerKey, bool inAllowsOccurrenceDisplay) => Display = new Display(inMonikerKey);

		public Mesh MakeOccurrence(object inOwner, Transform inTransform, LevelKey inLevelKey) => new Mesh { SourceMesh = this, SourceTransform = inTransform };

		public void SetSourceMesh(Mesh inSourceMesh, UndoManager inUndoManager)
		{
			SourceMesh = inSourceMesh;
			inUndoManager?.RecordChange();
		}
	}
}

namespace TopSolid.Kernel.GR.Attributes
{
	public class Layer(string inName)
	{
		public static readonly Layer Empty = new Layer("");
		public string Name { get; } = inName;
	}
}

namespace TopSolid.Kernel.GR.Displays
{
	public class DisplayOptions
	{
	}

	public class Display(ItemMonikerKey inMonikerKey)
	{
		public ItemMonikerKey MonikerKey { get; } = inMonikerKey;
		public Color DefaultColor { get; set; }
		public Layer DefaultLayer { get; set; }
		public Transparency DefaultTransparency { get; set; }
	}
}

namespace TopSolid.Kernel.SX.Drawing
{
	public class Color(string inName)
	{
		public static readonly Color Empty = new Color("");
		public string Name { get; } = inName;
	}

	public class Transparency(double inValue)
	{
		public static readonly Transparency Empty = new Transparency(-1), Opaque = new Transparency(0);
		public double Value { get; } = inValue;
	}
}

namespace TopSolid.Kernel.SX.IO
{
	public interface IWriter
	{
		void Write(bool inValue);
	}

	public interface IReader
	{
		bool ReadBoolean();
	}

	public class Writer(Stream inStream) : BinaryWriter(inStream), IWriter;

	public class Reader(Stream inStream) : BinaryReader(inStream), IReader;
}

namespace TopSolid.Kernel.TX.Items
{
	public class ItemOperationKey(int[] inIds)
	{
		public static readonly ItemOperationKey PreviewKey = new ItemOperationKey([]);
		public int[] Ids { get; } = inIds;
	}

	public class ItemMonikerKey(ItemOperationKey inOperationKey)
	{
		public ItemOperationKey OperationKey { get; } = inOperationKey;
	}
}

namespace TopSolid.Kernel.TX.Undo
{
	public class UndoManager
	{
		public int ChangeCount { get; private set; }
		public void RecordChange() => ChangeCount++;
	}
}
