namespace Screens
{
    // A closed DialogScreen always leaves Yes, No or Cancel.
    public enum DlgResult { None, Yes, No, Cancel }

    public enum Containments { AllDisjoint, SomeDisjoint, SomeIntersect, AllContained }

    public enum CameraGrowth { None, Grow, Shrink }
}
