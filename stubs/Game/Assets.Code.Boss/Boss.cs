// Stand-in for the game's Assets.Code.Boss types, written from the add-on's callers.
using Assets.Code.Library;
using Assets.Code.Map.Generation.Biome;

namespace Assets.Code.Boss
{
    /// <summary>
    /// Stand-in for the game's BossDefinition.
    /// </summary>
    public class BossDefinition : SerializedLibraryElement<BossDefinition>
    {
        public BiomeType m_EndBiomeType;
        public BiomeType m_SelectBiomeType;
    }
}
