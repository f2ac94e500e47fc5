/*
 * Immutable record of one hero's goal text: actor name, goal, state and reward.
 * CharacterSheetSpeech.Format speaks it only when the name and goal both have text.
 */
namespace Accessibility
{
    internal sealed class HeroGoal
    {
        internal HeroGoal(
            string actorName,
            string goal,
            string state,
            string reward)
        {
            ActorName = actorName;
            Goal = goal;
            State = state;
            Reward = reward;
        }

        internal string ActorName { get; }

        internal string Goal { get; }

        internal string State { get; }

        internal string Reward { get; }
    }
}
