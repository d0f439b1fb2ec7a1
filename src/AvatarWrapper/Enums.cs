/*
 * Lists the skater abilities, the player attributes and the avatar animations. ABILITY counts from
 * 1, while PlayerAttribute keeps None at 0 and orders the skills differently, so their numbers
 * don't match: Accelerate is 2 in one and 3 in the other.
 */
namespace AvatarWrapper
{
    // numbered 1..7: the setup screen picks its rating rows and wraps its highlight by these numbers
    public enum ABILITY
    {
        TopSpeed = 1,
        Accelerate = 2,
        Endurance = 3,
        Cornering = 4,
        Sprint = 5,
        Jump = 6,
        Throw = 7
    }

    public enum PlayerAttribute
    {
        None,
        MaxSpeed,
        Turning,
        Accelerate,
        Endurance,
        Jump,
        Sprint,
        Throw
    }

    public enum AnimationsInOrder
    {
        Climb,
        Crawl,
        Faint,
        Jump,
        Kick,
        PickUp,
        Pull,
        Punch,
        Push,
        Run,
        SitIdle,
        Steer,
        StrafeLeft,
        StrafeRight,
        SwimFreestyle,
        SwimUnderwater,
        SwingBat,
        SwingClub,
        SwingHammer,
        Throw,
        Walk
    }
}
