// Stand-in for the game's Assets.Code.Token.Events types, written from the add-on's callers.
using Assets.Code.Actor;
using Assets.Code.Events;
using Assets.Code.Source;
using Assets.Code.Token;

namespace Assets.Code.Token.Events
{
    /// <summary>
    /// Stand-in for the game's EventTokenAdded.
    /// </summary>
    public class EventTokenAdded
    {
        public uint m_ActorGuid;
        public int m_AddAmount;
        public bool m_IsPopTextValid;
        public string m_TokenId;

        /// <summary>
        /// Raises the event to every listener registered with EventManager.
        /// </summary>
        public static void Trigger(uint actorGuid, int addAmount, bool isPopTextValid, string tokenId)
        {
            EventTokenAdded evt = new EventTokenAdded();
            evt.m_ActorGuid = actorGuid;
            evt.m_AddAmount = addAmount;
            evt.m_IsPopTextValid = isPopTextValid;
            evt.m_TokenId = tokenId;
            EventManager.Trigger(evt);
        }
    }

    /// <summary>
    /// Stand-in for the game's EventTokenConsumed.
    /// </summary>
    public class EventTokenConsumed
    {
        public uint m_ActorGuid;
        public TokenConsumeType m_TokenConsumeType;
        public string m_TokenId;

        /// <summary>
        /// Raises the event to every listener registered with EventManager.
        /// </summary>
        public static void Trigger(uint actorGuid, TokenConsumeType tokenConsumeType, string tokenId)
        {
            EventTokenConsumed evt = new EventTokenConsumed();
            evt.m_ActorGuid = actorGuid;
            evt.m_TokenConsumeType = tokenConsumeType;
            evt.m_TokenId = tokenId;
            EventManager.Trigger(evt);
        }
    }

    /// <summary>
    /// Stand-in for the game's EventTokenNegated.
    /// </summary>
    public class EventTokenNegated
    {
        public uint m_ActorGuid;
        public string m_CauseTokenId;
        public bool m_IsLockedTeamPosition;
        public bool m_IsPopTextValid;
        public bool m_IsUiValid;
        public string m_NegatedTokenId;
        public string m_SourceId;
        public SourceType m_SourceType;

        /// <summary>
        /// Raises the event to every listener registered with EventManager.
        /// </summary>
        public static void Trigger(uint actorGuid, string causeTokenId, bool isLockedTeamPosition, bool isPopTextValid, bool isUiValid, string negatedTokenId, string sourceId, SourceType sourceType)
        {
            EventTokenNegated evt = new EventTokenNegated();
            evt.m_ActorGuid = actorGuid;
            evt.m_CauseTokenId = causeTokenId;
            evt.m_IsLockedTeamPosition = isLockedTeamPosition;
            evt.m_IsPopTextValid = isPopTextValid;
            evt.m_IsUiValid = isUiValid;
            evt.m_NegatedTokenId = negatedTokenId;
            evt.m_SourceId = sourceId;
            evt.m_SourceType = sourceType;
            EventManager.Trigger(evt);
        }
    }

    /// <summary>
    /// Stand-in for the game's EventTokenRemoved.
    /// </summary>
    public class EventTokenRemoved
    {
        public ActorInstance Actor;
        public bool IsLockedTeamPosition;
        public SourceType Source;
        public uint SourceActorGuid;
        public string SourceId;
        public TokenDefinition Token;

        /// <summary>
        /// Raises the event to every listener registered with EventManager.
        /// </summary>
        public static void Trigger(ActorInstance actor, bool isLockedTeamPosition, SourceType source, uint sourceActorGuid, string sourceId, TokenDefinition token)
        {
            EventTokenRemoved evt = new EventTokenRemoved();
            evt.Actor = actor;
            evt.IsLockedTeamPosition = isLockedTeamPosition;
            evt.Source = source;
            evt.SourceActorGuid = sourceActorGuid;
            evt.SourceId = sourceId;
            evt.Token = token;
            EventManager.Trigger(evt);
        }
    }

    /// <summary>
    /// Stand-in for the game's EventTokenReplaced.
    /// </summary>
    public class EventTokenReplaced
    {
        public uint m_ActorGuid;
        public string m_CauseTokenId;
        public bool m_IsLockedTeamPosition;
        public bool m_IsPopTextValid;
        public bool m_IsUiValid;
        public string m_ReplaceAddTokenId;
        public string m_ReplaceRemoveTokenId;
        public string m_SourceId;
        public SourceType m_SourceType;

        /// <summary>
        /// Raises the event to every listener registered with EventManager.
        /// </summary>
        public static void Trigger(uint actorGuid, string causeTokenId, bool isLockedTeamPosition, bool isPopTextValid, bool isUiValid, string replaceAddTokenId, string replaceRemoveTokenId, string sourceId, SourceType sourceType)
        {
            EventTokenReplaced evt = new EventTokenReplaced();
            evt.m_ActorGuid = actorGuid;
            evt.m_CauseTokenId = causeTokenId;
            evt.m_IsLockedTeamPosition = isLockedTeamPosition;
            evt.m_IsPopTextValid = isPopTextValid;
            evt.m_IsUiValid = isUiValid;
            evt.m_ReplaceAddTokenId = replaceAddTokenId;
            evt.m_ReplaceRemoveTokenId = replaceRemoveTokenId;
            evt.m_SourceId = sourceId;
            evt.m_SourceType = sourceType;
            EventManager.Trigger(evt);
        }
    }
}
