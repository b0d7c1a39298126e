namespace Pelbenor.Platform
{
    /// <summary>Extension forms used on the platform's models.</summary>
    public static class PlatformExtensions
    {
        public static bool EqualsNullAsZero(this int? value, int? other) => (value ?? 0) == (other ?? 0);

        /// <summary>True when there is no reply or the reply has no rows list.</summary>
        public static bool IsNullOrEmplty(this Models.Statistics.PayRollList list) => list?.Data == null;
    }
}
