/*
 * Holds one skill use as an immutable value: validity, actor number, skill id and name, and an
 * equipped flag, set once and read through properties.
 */
namespace AltarAccessibility {
    sealed class SkillUsage {
        /// <summary>
        /// One shared instance with IsValid false, actor zero and empty strings.
        /// </summary>
        public static readonly SkillUsage Empty = new SkillUsage(false, 0, string.Empty, string.Empty, false);

        readonly bool isValid;
        readonly uint actorGuid;
        readonly string skillId;
        readonly string skillName;
        readonly bool wasEquipped;

        /// <summary>
        /// Stores each argument as given, with no checks, so null strings stay null.
        /// </summary>
        public SkillUsage(bool isValid, uint actorGuid, string skillId, string skillName, bool wasEquipped) {
            this.isValid = isValid;
            this.actorGuid = actorGuid;
            this.skillId = skillId;
            this.skillName = skillName;
            this.wasEquipped = wasEquipped;
        }

        public bool IsValid { get { return isValid; } }
        public uint ActorGuid { get { return actorGuid; } }
        public string SkillId { get { return skillId; } }
        public string SkillName { get { return skillName; } }
        public bool WasEquipped { get { return wasEquipped; } }
    }
}
