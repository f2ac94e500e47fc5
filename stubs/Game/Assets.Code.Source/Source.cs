// Stand-in for the game's Assets.Code.Source types, written from the add-on's callers.

namespace Assets.Code.Source
{
    /// <summary>
    /// Stand-in for the game's SourceDefinition.
    /// </summary>
    public class SourceDefinition<T>
    {
        public T Definition { get; set; }
    }

    /// <summary>
    /// Stand-in for the game's SourceType.
    /// </summary>
    public class SourceType
    {
        public static readonly SourceType BARK = new SourceType("BARK");
        public static readonly SourceType COMBAT = new SourceType("COMBAT");
        public static readonly SourceType DEBUG = new SourceType("DEBUG");
        public static readonly SourceType DOT = new SourceType("DOT");
        public static readonly SourceType DRIVING = new SourceType("DRIVING");
        public static readonly SourceType OVERSTRESS = new SourceType("OVERSTRESS");
        public static readonly SourceType REST_ITEM = new SourceType("REST_ITEM");

        private readonly string m_name;
        public bool m_IsPopTextEligible = true;

        private SourceType(string name)
        {
            m_name = name;
        }

        public string GetName()
        {
            return m_name;
        }
    }
}
