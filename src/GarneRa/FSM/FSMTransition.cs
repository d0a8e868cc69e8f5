/*
 * A guarded edge: when TransDelegate returns true, the FSM moves to TargetState, passing through
 * InterState unless it is -1.
 */
namespace GarneRa.FSM
{
    public class FSMTransition
    {
        public delegate bool TransitionDelegate();

        public FSMTransition()
        {

        }

        public TransitionDelegate TransDelegate { get; set; }
        public int TargetState { get; set; }
        public int InterState { get; set; }
    }
}
