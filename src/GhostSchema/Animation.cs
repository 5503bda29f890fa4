/*
 * FlatBuffers struct for one animation event in a ghost recording: eight inline bytes holding a
 * float Time at offset 0 and an int Anim at offset 4, read in place from the buffer.
 */
using Google.FlatBuffers;

namespace GhostSchema
{
	public struct Animation : IFlatbufferObject
	{
		private Struct __p;

		public ByteBuffer ByteBuffer { get { return __p.bb; } }

		public void __init(int _i, ByteBuffer _bb)
		{
			__p = new Struct(_i, _bb);
		}

		public Animation __assign(int _i, ByteBuffer _bb)
		{
			__init(_i, _bb);
			return this;
		}

		public float Time { get { return __p.bb.GetFloat(__p.bb_pos); } }
		public int Anim { get { return __p.bb.GetInt(__p.bb_pos + 4); } }

		public static Offset<Animation> CreateAnimation(FlatBufferBuilder builder, float Time, int Anim)
		{
			// The builder writes from back to front, so after aligning to 4 and reserving 8 bytes,
			// Anim is put first to end up at offset 4.
			builder.Prep(4, 8);
			builder.PutInt(Anim);
			builder.PutFloat(Time);
			return new Offset<Animation>(builder.Offset);
		}
	}
}
