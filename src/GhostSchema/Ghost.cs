/*
 * FlatBuffers table at the root of a ghost recording, holding a vector of Position structs and a
 * vector of Animation structs. Readers call GetRootAsGhost on a buffer and index the vectors.
 * Writers build each vector first, then call CreateGhost, or StartGhost, the Add methods and
 * EndGhost, because a table cannot be started while a vector is still open.
 */
using Google.FlatBuffers;

namespace GhostSchema
{
	public struct Ghost : IFlatbufferObject
	{
		private Table __p;

		public ByteBuffer ByteBuffer { get { return __p.bb; } }

		public static Ghost GetRootAsGhost(ByteBuffer _bb)
		{
			return GetRootAsGhost(_bb, new Ghost());
		}

		public static Ghost GetRootAsGhost(ByteBuffer _bb, Ghost obj)
		{
			// The first int at the buffer's position is the root table's offset, counted from that
			// position.
			return obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb);
		}

		public void __init(int _i, ByteBuffer _bb)
		{
			__p = new Table(_i, _bb);
		}

		public Ghost __assign(int _i, ByteBuffer _bb)
		{
			__init(_i, _bb);
			return this;
		}

		public Position? Positions(int j)
		{
			// Vtable offset 4 is field slot 0; a result of zero means the field was never written,
			// so null is returned and PositionsLength reports 0.
			int o = __p.__offset(4);
			if (o == 0) {
				return null;
			}
			// Each Position takes 12 bytes, so element j starts at the vector start plus j * 12; j
			// is expected to stay below PositionsLength.
			return new Position().__assign(__p.__vector(o) + j * 12, __p.bb);
		}

		public int PositionsLength
		{
			get {
				int o = __p.__offset(4);
				return o != 0 ? __p.__vector_len(o) : 0;
			}
		}

		public Animation? Animations(int j)
		{
			int o = __p.__offset(6);
			if (o == 0) {
				return null;
			}
			// Animations are 8-byte structs; for example, element 3 starts 24 bytes into the
			// vector.
			return new Animation().__assign(__p.__vector(o) + j * 8, __p.bb);
		}

		public int AnimationsLength
		{
			get {
				int o = __p.__offset(6);
				return o != 0 ? __p.__vector_len(o) : 0;
			}
		}

		public static Offset<Ghost> CreateGhost(FlatBufferBuilder builder,
			VectorOffset positionsOffset = default(VectorOffset),
			VectorOffset animationsOffset = default(VectorOffset))
		{
			builder.StartTable(2);
			// The order of the Add calls does not matter. A default VectorOffset of 0 equals the
			// default passed to AddOffset, so an omitted vector is left out of the table.
			AddAnimations(builder, animationsOffset);
			AddPositions(builder, positionsOffset);
			return EndGhost(builder);
		}

		public static void StartGhost(FlatBufferBuilder builder)
		{
			builder.StartTable(2);
		}

		public static void AddPositions(FlatBufferBuilder builder, VectorOffset positionsOffset)
		{
			builder.AddOffset(0, positionsOffset.Value, 0);
		}

		public static void StartPositionsVector(FlatBufferBuilder builder, int numElems)
		{
			// Elements are 12 bytes with 4-byte alignment, matching Position's layout.
			builder.StartVector(12, numElems, 4);
		}

		public static void AddAnimations(FlatBufferBuilder builder, VectorOffset animationsOffset)
		{
			builder.AddOffset(1, animationsOffset.Value, 0);
		}

		public static void StartAnimationsVector(FlatBufferBuilder builder, int numElems)
		{
			builder.StartVector(8, numElems, 4);
		}

		public static Offset<Ghost> EndGhost(FlatBufferBuilder builder)
		{
			int o = builder.EndTable();
			return new Offset<Ghost>(o);
		}
	}
}
