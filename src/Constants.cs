/*
 * App name shown as dialog title; a shared progress-form slot.
 */
namespace QuanoDex
{
    public static class Constants
    {
        public const string cAppName = "QuanoDex";
        public static frmProgress frmProgress = null;
    }
}
