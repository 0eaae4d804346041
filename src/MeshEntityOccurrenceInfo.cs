using System;
using System.Runtime.InteropServices;
using TopSolid.Kernel.DB.D3.Entities;
using TopSolid.Kernel.DB.Elements;
using TopSolid.Kernel.DB.Entities;
using TopSolid.Kernel.G.D3;
using TopSolid.Kernel.SX.IO;

namespace TopSolid.Kernel.DB.D3.Meshes
{
	/// <summary>
	/// The mesh entity occurrence info class.
	/// </summary>
	[Guid("8F7061FE-B71B-496D-A5CB-69C78CCCDCC9")]
	public sealed class MeshEntityOccurrenceInfo : GeometricEntityOccurrenceInfo
	{
		#region Constructors

		/// <summary>
		/// Main constructor extending <see cref="GeometricEntityOccurrenceInfo.GeometricEntityOccurrenceInfo(Entity,Entity,Boolean,Transform)"/>.
		/// </summary>
		public MeshEntityOccurrenceInfo(MeshEntity inOwner, Entity inSource, bool inIsDependent, Transform inTransform) :
			base(inOwner, inSource, inIsDependent, inTransform)
		{
		}

		/// <summary>
		/// The serialization constructor.
		/// </summary>
		public MeshEntityOccurrenceInfo(IReader inReader, Object inOwner) :
			base(inReader, inOwner)
		{
		}

		/// <summary>
		/// Copy constructor extending <see cref="GeometricEntityOccurrenceInfo.GeometricEntityOccurrenceInfo(GeometricEntityOccurrenceInfo,Entity)"/>.
		/// </summary>
		public MeshEntityOccurrenceInfo(MeshEntityOccurrenceInfo inOriginal, Entity inOwner) :
			base(inOriginal, inOwner)
		{
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the owner.
		/// </summary>
		public new MeshEntity Owner
		{
			// Owner and Source are retyped views of the base values and return null when the
			// stored entity is not a MeshEntity.
			get => base.Owner as MeshEntity;
			set => base.Owner = value;
		}

		/// <summary>
		/// Gets the source occurrence info, null if none.
		/// </summary>
		public new MeshEntityOccurrenceInfo SourceOccurrenceInfo => base.SourceOccurrenceInfo as MeshEntityOccurrenceInfo;

		/// <summary>
		/// Gets or sets the source.
		/// </summary>
		public new MeshEntity Source
		{
			get => base.Source as MeshEntity;
			set => base.Source = value;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Overridden from <see cref="GeometricEntityOccurrenceInfo.Clone(Entity)"/>.
		/// </summary>
		public override EntityOccurrenceInfo Clone(Entity inOwner)
		{
			// The copy is bound to the given owner, so a cloned entity never shares occurrence
			// info with the original.
			return new MeshEntityOccurrenceInfo(this, inOwner);
		}

		/// <summary>
		/// Overridden from <see cref="GeometricEntityOccurrenceInfo.UpdateOccurrenceGeometrySourceTransform()"/>.
		/// </summary>
		protected override void UpdateOccurrenceGeometrySourceTransform()
		{
			base.UpdateOccurrenceGeometrySourceTransform();

			// The base update runs first so that SourceTransform holds its new value before it is
			// pushed onto the owner's mesh, which keeps a linked copy placed where its source is.
			Owner.Geometry.SourceTransform = SourceTransform;
		}

        /// <summary>
        /// Overridden from <see cref="GeometricEntityOccurrenceInfo.Write(IWriter)"/>.
        /// </summary>
        public override void Write(IWriter inWriter)
        {
            // Only the base state is written, as this class adds no fields of its own.
            base.Write(inWriter);
        }

        #endregion
    }
}
