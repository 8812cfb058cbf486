/*
 * Defines the process exit codes, each named CD_n with n as its value. Code shown here uses CD_16
 * to CD_18 for bad --rcount, --rseconds and --type values. It uses CD_19 and CD_20 for missing
 * pool and config paths, CD_32 to CD_34 for agent config load failures, and CD_40 for a failed
 * uploader config save.
 */
namespace EventUploader.Const
{
    /// <summary>
    /// 終了コード
    /// </summary>
    public enum EExitCode : int
    {
        CD_0 = 0,
        CD_1 = 1,
        CD_8 = 8,
        CD_16 = 16,
        CD_17 = 17,
        CD_18 = 18,
        CD_19 = 19,
        CD_20 = 20,
        CD_32 = 32,
        CD_33 = 33,
        CD_34 = 34,
        CD_35 = 35,
        CD_36 = 36,
        CD_40 = 40,
        CD_64 = 64,
        CD_72 = 72,
        CD_96 = 96,
        CD_97 = 97,
        CD_98 = 98,
        CD_99 = 99,
        CD_104 = 104,
        CD_105 = 105,
        CD_106 = 106,
        CD_107 = 107,
        CD_108 = 108,
        CD_112 = 112,
        CD_120 = 120,
        CD_128 = 128,
        CD_129 = 129,
        CD_130 = 130,
        CD_159 = 159,
        CD_160 = 160,
        CD_161 = 161,
        CD_192 = 192,
        CD_193 = 193,
        CD_194 = 194,
        CD_255 = 255,
    }
}
