/*
 * Byte-sized delta instruction kinds numbered 0 to 3: Noop, Add, Run and Copy.
 */
namespace Xdelta
{
    namespace Instructions
    {
        public enum InstructionType : byte
        {
            Noop = 0,
            Add,
            Run,
            Copy
        }
    }
}
