/*
 * Runs a finite state machine whose states are integer ids mapped to FSMState objects, each with
 * one delegate called with ON_ENTER, ON_UPDATE or ON_LEAVE. Update calls the current state's
 * delegate, then takes the first transition whose condition holds and switches through SetState,
 * optionally via an intermediate state that later moves on with NEXT_STATE. States marked for
 * stacking record the state left before them on a bounded stack, which LAST_STATE pops to go back.
 * A static ring buffer shared by every machine records the names of entered states for debugging.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GarneRa.FSM
{
    public class FSM
    {
        /// <summary>
        /// Negative ids are commands rather than states: SetState handles NEXT_STATE and LAST_STATE
        /// specially and rejects any other negative id.
        /// </summary>
        public static readonly int STATE_UNDEFINED = -1;
        public static readonly int NEXT_STATE = -2;
        public static readonly int LAST_STATE = -3;

        public static readonly int ON_UPDATE = 0;
        public static readonly int ON_ENTER = 1;
        public static readonly int ON_LEAVE = 2;

        private const int MAX_STACKSIZE = 16;
        private const int MAX_STATE_HISTORY = 20;
        /// <summary>
        /// Static, so entries from all machines interleave in one ring buffer of 20 names.
        /// </summary>
        private static readonly string[] STATE_HISTORY = new string[MAX_STATE_HISTORY];

        private static int m_historyCount;
        private readonly Hashtable m_states;
        private readonly ArrayList m_stateStack;
        private int m_currentState;
        private int m_lastState;
        private int m_nextState;

        public FSM(string _name = "nonameset", bool _logStateSwitches = false)
        {
            m_states = new Hashtable();
            m_currentState = STATE_UNDEFINED;
            m_lastState = STATE_UNDEFINED;
            m_nextState = STATE_UNDEFINED;
            m_stateStack = new ArrayList(MAX_STACKSIZE);

            DebugLogStateSwitches = _logStateSwitches;
            Name = _name;
        }

        public bool DebugLogStateSwitches { get; set; }
        public string Name { get; set; }
        public int NewState { get; private set; }

        public static bool TransitionAlwaysTrue()
        {
            return true;
        }

        public static void StoreOnEnter(string _stateName)
        {
            // Writes at the cursor and then advances it, wrapping to 0 after slot 19, so once 20
            // names are stored the oldest is overwritten.
            STATE_HISTORY[m_historyCount++] = _stateName;
            if (m_historyCount >= MAX_STATE_HISTORY)
            {
                m_historyCount = 0;
            }
        }

        public static string GetStateHistory()
        {
            var result = string.Empty;
            for (var i = 0; i < STATE_HISTORY.Length; i++)
            {
                // Walks backwards from the cursor and wraps below zero, e.g. with the cursor at 3
                // it reads slots 3, 2, 1, 0, 19, 18 and so on; unfilled slots give empty lines.
                var idx = m_historyCount - i;
                if (idx < 0)
                {
                    idx += STATE_HISTORY.Length;
                }
                result += STATE_HISTORY[idx] + "\n";
            }
            return result;
        }

        public void AddState(int _id, FSMState.StateDelegate _stateDelegate, string _name, bool _stack = true)
        {
            // A duplicate id is logged and ignored, so the first registration stays.
            if (m_states.ContainsKey(_id))
            {
                Debug.Log("ERROR: The state " + _name + " overwrites existing state " + ((FSMState) m_states[_id])
                    .Name);

                return;
            }
            m_states.Add(_id, new FSMState(_id, _name, _stateDelegate, _stack));
        }

        public void AddTransition(int _id, FSMTransition.TransitionDelegate _transitionDelegate, int _targetStateId, int _interStateId = -1)
        {
            // The source state must already be added with AddState; transitions are appended, so
            // they are tried in the order they were added.
            var sourceState = (FSMState) m_states[_id];
            FSMTransition trans = new FSMTransition {TransDelegate = _transitionDelegate, TargetState = _targetStateId, InterState = _interStateId};

            sourceState.AddTransition(trans);
        }

        public int GetState()
        {
            return m_currentState;
        }

        public string GetStateName()
        {
            return ((FSMState) m_states[m_currentState]).Name;
        }

        public int GetLastState()
        {
            return m_lastState;
        }

        public int GetNextState()
        {
            // When the pending target is LAST_STATE, the answer is the top of the state stack, the
            // state a pop would return to.
            return (m_nextState == LAST_STATE) ? (int) m_stateStack[0] : m_nextState;
        }

        public List<FSMState> GetStatesByTargetState(int _targetStateId)
        {
            var states = new List<FSMState>();
            foreach (FSMState state in m_states.Values)
            {
                if (state.HasTransitionTargetState(_targetStateId))
                {
                    states.Add(state);
                }
            }
            return states;
        }

        public void Update()
        {
            if (m_currentState <= STATE_UNDEFINED)
            {
                Debug.Log("ERROR: No start state set!! Use SetState() to do so!");
                return;
            }

            var curState = ((FSMState) m_states[m_currentState]);
            if (curState.Delegate != null)
            {
                curState.Delegate(ON_UPDATE);
            }

            var trans = curState.DoTransitions();
            if (trans == null)
                return;

            // InterState defaults to -1, equal to STATE_UNDEFINED, so plain transitions go
            // straight to the target; otherwise the target is parked in m_nextState for a later
            // SetState(NEXT_STATE).
            if (trans.InterState == STATE_UNDEFINED)
            {
                SetState(trans.TargetState);
            }
            else
            {
                m_nextState = trans.TargetState;
                SetState(trans.InterState);
            }
        }

        public void SetState(int _newStateId)
        {
            if (_newStateId == NEXT_STATE)
            {
                if (m_nextState != STATE_UNDEFINED)
                {
                    _newStateId = m_nextState;
                    m_nextState = STATE_UNDEFINED;
                }
                else
                {
                    Debug.Log("ERROR: next state is not set!");
                    return;
                }
            }

            if (_newStateId == LAST_STATE)
            {
                PopToLastState();
                return;
            }

            // Valid ids run from 0 to the number of added states minus one, so ids are expected to
            // be contiguous from 0.
            if (_newStateId < 0 || _newStateId >= m_states.Count)
            {
                Debug.Log("This is an invalid state (id: " + _newStateId + ")");
                return;
            }

            NewState = _newStateId;

            // On the first switch there is no current state yet; the Hashtable lookup of -1 yields
            // null, so the leave step is skipped.
            var curState = (FSMState) m_states[m_currentState];
            if (curState != null)
            {
                if (curState.Delegate != null)
                {
                    curState.Delegate(ON_LEAVE);
                }
                // Only leaving a stacked state updates m_lastState, so non-stacked states are
                // passed over when going back.
                if (curState.Stack)
                {
                    m_lastState = m_currentState;
                }
            }

            m_currentState = _newStateId;

            var newState = (FSMState) m_states[m_currentState];
            StoreOnEnter(newState.Name);
            if (newState.Delegate != null)
            {
                newState.Delegate(ON_ENTER);
                if (DebugLogStateSwitches)
                {
                    Debug.Log("FSM " + Name + ":" + newState.Name);
                }
            }

            PushState();
        }

        private void PushState()
        {
            var state = (FSMState) m_states[m_currentState];
            if (state == null)
                return;

            if (!state.Stack)
                return;

            // At 16 entries the bottom (oldest) entry is dropped before the new one goes on top at
            // index 0.
            if (m_stateStack.Count >= MAX_STACKSIZE)
            {
                m_stateStack.RemoveAt(MAX_STACKSIZE - 1);
            }
            m_stateStack.Insert(0, m_lastState);
        }

        private void PopToLastState()
        {
            if (m_stateStack.Count <= 0)
            {
                Debug.Log("The state stack is empty. Cannot go back to any state");
                return;
            }

            // The top entry is the stacked state left before the current one.
            var newState = (int) m_stateStack[0];
            m_stateStack.RemoveAt(0);

            // The first entry ever pushed is STATE_UNDEFINED because m_lastState starts there;
            // popping it is rejected as invalid and the machine stays in its current state.
            SetState(newState);

            // A stacked state pushes the state just left on entry, so that entry is removed again
            // to keep going back past it.
            if (m_currentState == newState && ((FSMState) m_states[m_currentState]).Stack)
            {
                m_stateStack.RemoveAt(0);
            }
        }
    }
}
