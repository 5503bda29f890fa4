/*
 * FlatBuffers struct for one sampled ghost position: twelve inline bytes of floats, with Time at
 * offset 0, X at 4 and Y at 8.
 */
using Google.FlatBuffers;

namespace GhostSchema
{
	public struct Position : IFlatbufferObject
	{
		private Struct __p;

		public ByteBuffer ByteBuffer { get { return __p.bb; } }

		public void __init(int _i, ByteBuffer _bb)
		{
			__p = new Struct(_i, _bb);
		}

		public Position __assign(int _i, ByteBuffer _bb)
		{
			__init(_i, _bb);
			return this;
		}

		public float Time { get { return __p.bb.GetFloat(__p.bb_pos); } }
		public float X { get { return __p.bb.GetFloat(__p.bb_pos + 4); } }
		public float Y { get { return __p.bb.GetFloat(__p.bb_pos + 8); } }

		public static Offset<Position> CreatePosition(FlatBufferBuilder builder, float Time, float X, float Y)
		{
			// Fields are put in reverse, Y first, because the builder fills the buffer from its
			// end toward the front.
			builder.Prep(4, 12);
			builder.PutFloat(Y);
			builder.PutFloat(X);
			builder.PutFloat(Time);
			return new Offset<Position>(builder.Offset);
		}
	}
}
