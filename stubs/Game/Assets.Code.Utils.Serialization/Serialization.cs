// Stand-in for the game's Assets.Code.Utils.Serialization types, written from the add-on's callers.

namespace Assets.Code.Utils.Serialization
{
    /// <summary>
    /// Stand-in for the game's SaveUtils.
    /// </summary>
    public class SaveUtils
    {
        public enum SaveFailureReason
        {
        }

        public class SaveValidationAction
        {
        }
    }
}
