// Stand-in for the game's embark behaviour, written from the add-on's callers.
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Utils;

namespace Assets.Code.Embark
{
    /// <summary>
    /// The embark step: the biome chosen next and the end of the step.
    /// </summary>
    public class EmbarkBhv : SingletonMonoBehaviour<EmbarkBhv>
    {
        public BiomeChoice m_nextBiome;
        public bool m_isEmbarkEnded;

        public void SetNextBiome(BiomeChoice biomeChoice, bool isLoad)
        {
            m_nextBiome = biomeChoice;
        }

        public void EndEmbark()
        {
            m_isEmbarkEnded = true;
        }
    }
}
