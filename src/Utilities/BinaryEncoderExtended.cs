/*
 * Encode returns null for any coder and text it is given.
 */
namespace Rebellion.Utilities
{
    public static class BinaryEncoderExtended
    {
        public static byte[] Encode(BinaryEncoder.BP_Coder coder,string text)
        {
            return null;
        }

    }
}
