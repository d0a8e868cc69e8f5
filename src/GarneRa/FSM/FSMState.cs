/*
 * Holds one state of the FSM: its id, its name, the delegate that receives enter, update and leave
 * events, whether it takes part in the back stack, and its outgoing transitions.
 */
using System.Collections.Generic;

namespace GarneRa.FSM
{
    public class FSMState
    {
        private List<FSMTransition> m_transitions;
        public delegate void StateDelegate(int _event);

        public FSMState(int _id, string _name, StateDelegate _delegate, bool _stack)
        {
            Id = _id;
            Name = _name;
            Delegate = _delegate;
            Stack = _stack;

            m_transitions = new List<FSMTransition>();
        }

        public StateDelegate Delegate { get; set; }
        public string Name { get; set; }
        public int Id { get; set; }
        public bool Stack { get; set; }

        public void AddTransition(FSMTransition _transition)
        {
            m_transitions.Add(_transition);
        }

        public FSMTransition DoTransitions()
        {
            // Conditions are evaluated in the order added and the first that returns true wins;
            // later conditions are not called that tick.
            foreach (var trans in m_transitions)
            {
                if (trans.TransDelegate())
                    return trans;
            }

            return null;
        }

        public bool HasTransitionTargetState(int _stateId)
        {
            // Only the target is compared; the intermediate state is ignored.
            foreach (var trans in m_transitions)
            {
                if (trans.TargetState == _stateId)
                    return true;
            }

            return false;
        }
    }
}
