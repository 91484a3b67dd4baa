using System.Collections.Generic;

namespace LorneZo.Configuration
{
    /// <summary>
    /// One clock code: the code text printed for an hour, minute, day ... index.
    /// </summary>
    public interface IAlphaCode
    {
        int Index { get; set; }

        string Code { get; set; }

        int MaxLength { get; }

        List<IAlphaCode> GetDefaultCodes();
    }
}
