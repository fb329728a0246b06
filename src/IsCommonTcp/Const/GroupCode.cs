/*
 * Defines six consecutive unsigned 16-bit group codes, 10001 through 10006, as compile-time
 * constants that callers refer to by name.
 */
namespace IsCommonTcp.Const
{
    public static class GroupCode
    {
        public const ushort GROUPCODE_DESKTOP = 10001;
        public const ushort GROUPCODE_PRESENTATION = 10002;
        public const ushort GROUPCODE_SHARED = 10003;
        public const ushort GROUPCODE_COMPARISON = 10004;
        public const ushort GROUPCODE_GROUPWORK = 10005;
        public const ushort GROUPCODE_SEND_TEMPLATE = 10006;
    }
}
