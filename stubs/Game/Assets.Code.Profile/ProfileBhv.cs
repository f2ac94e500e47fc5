// Stand-in for the game's profile behaviour, written from the add-on's callers.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Assets.Code.Game;
using Assets.Code.Utils;

namespace Assets.Code.Profile
{
    /// <summary>
    /// The current profile and the copy of its run saves into the next mod profile. The add-on
    /// rewrites CopyProfileToMod's Kingdom destination (the one call that reads local 0, the
    /// current profile's guid, right after a store), so that shape is kept.
    /// </summary>
    public class ProfileBhv : SingletonMonoBehaviour<ProfileBhv>
    {
        private uint m_NextProfileGuid;
        public ProfileInstance m_currentProfile;
        public string m_saveRoot = string.Empty;
        public readonly List<string> m_modCopyDestinations = new List<string>();

        public ProfileInstance GetCurrentProfile()
        {
            return m_currentProfile;
        }

        public string GetProfileRunSavesDirectoryNameByModClassification(uint profileGuid, GameType gameType, bool isModded)
        {
            return (isModded ? "mod_" : string.Empty) + "profile_" + profileGuid + "_" + gameType;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CopyProfileToMod()
        {
            uint profileGuid = GetCurrentProfile().ProfileGuid;
            string saveRoot;
            string kingdomDestination = (saveRoot = m_saveRoot) + GetProfileRunSavesDirectoryNameByModClassification(profileGuid, GameType.KINGDOM, false);
            string expeditionDestination = saveRoot + GetProfileRunSavesDirectoryNameByModClassification(m_NextProfileGuid, GameType.EXPEDITION, true);
            m_modCopyDestinations.Add(expeditionDestination);
            m_modCopyDestinations.Add(kingdomDestination);
        }
    }
}
