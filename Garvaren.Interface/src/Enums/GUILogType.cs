/*
 * Serializable flags enum with one bit per value, so entries combine; for instance LOG_TO_UI |
 * LOG_LEVEL_ERROR gives 1 + 32 = 33.
 */
using System;

namespace Garvaren.Interface.Enums
{
    [Flags, Serializable]
    public enum GUILogType
    {
        LOG_TO_UI               = 1,
        LOG_LEVEL_DEBUG         = 2,
        LOG_LEVEL_DIAG          = 4,
        LOG_LEVEL_INFO          = 8,
        LOG_LEVEL_WARNING       = 16,
        LOG_LEVEL_ERROR         = 32,
        LOG_LEVEL_TERMINAL_CMD  = 64,
        LOG_LEVEL_IMAGER        = 128,
        LOG_LEVEL_TERMINAL      = 256
    }
}
