/*
 * These tests exercise the FSM class's update, state switching, stacking, LAST_STATE and
 * NEXT_STATE rules. They use a helper that builds states which log each event they receive.
 * Further tests check that the shipped pickup and achievement data load through the game's
 * loaders, that the Markov name generator follows its samples without repeats, and how Grid2D
 * fills circles and rebuilds its pool of free cells.
 */
namespace CannonRun.Tests
{
    using System.Collections.Generic;
    using System.Linq;
    using GarneRa.FSM;
    using GarneRa.utility;
    using UnityEngine;
    using Xunit;

    /// <summary>
    /// The state machine rules the game flow rests on, the shipped data files and the grid and
    /// name utilities.
    /// </summary>
    public class FsmAndDataTests
    {
        /// <summary>
        /// The FSM hands each callback an event number that indexes this array. The expected logs
        /// therefore depend on 0 meaning update, 1 enter and 2 leave.
        /// </summary>
        private static readonly string[] s_events = { "update", "enter", "leave" };

        /// <summary>
        /// States 0..n-1 named S0, S1...; each logs "event id" to _log.
        /// </summary>
        private static FSM MakeFsm(List<string> _log, params bool[] _stacked)
        {
            FSM fsm = new FSM("Test");
            for (int i = 0; i < _stacked.Length; i++)
            {
                // C# shares a for loop's variable across iterations. Without this copy, every
                // lambda would log the final value of i (the state count) instead of its own id.
                int id = i;
                // The last argument sets whether the state is stacked, which is what LAST_STATE
                // and GetLastState work from.
                fsm.AddState(id, _event => _log.Add(s_events[_event] + " " + id), "S" + id, _stacked[i]);
            }
            return fsm;
        }

        [Fact]
        public void Update_RunsTheStateThenItsFirstTrueTransition()
        {
            List<string> log = new List<string>();
            FSM fsm = MakeFsm(log, true, true, true);
            // This condition is false, so the transition is skipped. The next one is the first
            // true transition and wins, so the third, also true, is never reached.
            fsm.AddTransition(0, () => false, 2);
            fsm.AddTransition(0, FSM.TransitionAlwaysTrue, 1);
            fsm.AddTransition(0, FSM.TransitionAlwaysTrue, 2);

            // With no state set, Update runs no callback and leaves the state undefined.
            fsm.Update();
            Assert.Equal(FSM.STATE_UNDEFINED, fsm.GetState());
            Assert.Empty(log);

            fsm.SetState(0);
            fsm.Update();

            // Trace of the update: SetState entered S0, Update ran S0, then the first true
            // transition left S0 and entered S1.
            Assert.Equal(new[] { "enter 0", "update 0", "leave 0", "enter 1" }, log);
            Assert.Equal(1, fsm.GetState());
            Assert.Equal(0, fsm.GetLastState());
        }

        [Fact]
        public void SetState_RefusesUnknownIdsAndAddState_KeepsTheFirstOfAnId()
        {
            List<string> log = new List<string>();
            FSM fsm = MakeFsm(log, true, true);
            // A second state with id 1 is ignored, so its null callback and its name are never
            // used.
            fsm.AddState(1, null, "Duplicate");
            fsm.SetState(1);

            // Only ids 0 and 1 exist, so both calls do nothing. The log shows S1 was never left.
            fsm.SetState(2);
            fsm.SetState(-7);

            Assert.Equal(1, fsm.GetState());
            Assert.Equal("S1", fsm.GetStateName());
            Assert.Equal(new[] { "enter 1" }, log);
        }

        [Fact]
        public void GetLastState_IsTheLastStackedStateLeft()
        {
            // S1 is not stacked, so leaving it records nothing. The last stacked state left stays
            // S0.
            FSM fsm = MakeFsm(new List<string>(), true, false, true);
            fsm.SetState(0);
            fsm.SetState(1);
            fsm.SetState(2);

            Assert.Equal(0, fsm.GetLastState());
        }

        [Fact]
        public void LastState_GoesBackThroughTheStackedStatesInTurn()
        {
            // Each stacked state pushes the state left before it: from S2 LAST_STATE goes back to
            // S1, then to S0, where the entry left is the undefined start.
            FSM fsm = MakeFsm(new List<string>(), true, true, true);
            fsm.SetState(0);
            fsm.SetState(1);
            fsm.SetState(2);

            fsm.SetState(FSM.LAST_STATE);
            Assert.Equal(1, fsm.GetState());

            fsm.SetState(FSM.LAST_STATE);
            Assert.Equal(0, fsm.GetState());

            fsm.SetState(FSM.LAST_STATE);
            Assert.Equal(0, fsm.GetState());
        }

        [Fact]
        public void LastState_WithNothingStacked_StaysInTheState()
        {
            // No state is stacked, so LAST_STATE has nowhere to return and S1 stays current.
            FSM fsm = MakeFsm(new List<string>(), false, false);
            fsm.SetState(0);
            fsm.SetState(1);

            fsm.SetState(FSM.LAST_STATE);

            Assert.Equal(1, fsm.GetState());
        }

        [Fact]
        public void NextState_LeavesAnInterStateForTheTransitionTarget_Once()
        {
            List<string> log = new List<string>();
            FSM fsm = MakeFsm(log, true, true, true);
            // The extra argument sends the transition to S1 first and keeps S2 as the next state
            // for a later NEXT_STATE.
            fsm.AddTransition(0, FSM.TransitionAlwaysTrue, 2, 1);
            fsm.SetState(0);

            fsm.Update();
            Assert.Equal(1, fsm.GetState());
            Assert.Equal(2, fsm.GetNextState());

            fsm.SetState(FSM.NEXT_STATE);
            Assert.Equal(2, fsm.GetState());

            log.Clear();
            // The pending next state was used up by the previous call, so this one neither
            // switches nor logs.
            fsm.SetState(FSM.NEXT_STATE);
            Assert.Equal(2, fsm.GetState());
            Assert.Empty(log);
        }

        [Fact]
        public void PickupData_ShippedRowsLoadOnceAsRunningTotals()
        {
            Host.Fresh();
            // Clearing the list forces the first call to read the file. The second call must leave
            // the list as it is, not append the rows again.
            Pickup.DataList = null;

            Pickup.LoadPickupData();
            Pickup.LoadPickupData();

            List<PickupData> totals = Pickup.DataList;
            List<PickupData> rows = Utils.LoadTextData<PickupData>("Data/PickupData");
            Assert.Equal((int)Pickup.PickupType.NUM, totals.Count);
            float sum = 0f;
            for (int i = 0; i < totals.Count; i++)
            {
                // Each loaded row holds the sum of the raw probabilities up to it. For example,
                // raw rows 0.2 and 0.3 load as 0.2 and 0.5.
                sum += rows[i].Probablity;
                Assert.Equal((Pickup.PickupType)i, totals[i].Type);
                Assert.Equal(sum, totals[i].Probablity, 5);
            }
            // The fruit share the whole roll; one fruit is open from the start.
            Assert.Equal(1f, totals[(int)Pickup.PickupType.LEMON].Probablity, 5);
            Assert.True(totals[0].Meter < 0f);
        }

        [Fact]
        public void AchievementData_ShippedRowsUseCheckedStatesAndKnownTriggers()
        {
            Host.Fresh();
            AchievementManager manager = new GameObject("Achievements").AddComponent<AchievementManager>();
            Engine.LoadScene();

            List<AchievementData> all = manager.AllAchievements;

            Assert.NotEmpty(all);
            Assert.Equal(all, manager.GetAchievementList());
            // Equal counts mean no two achievements share an id.
            Assert.Equal(all.Count, all.Select(_a => _a.Id).Distinct().Count());
            string[] checkedStates = { "STATE_PLAYING", "STATE_RESULT" };
            string[] triggers = { "Hearts", "Meters", "Pickup", "BonusPickup", "AdsWatched" };
            Assert.All(all, _a =>
            {
                Assert.Contains(_a.State, checkedStates);
                Assert.Contains(_a.Trigger1, triggers);
                Assert.True(_a.TriggerValue1 > 0);
            });
        }

        [Fact]
        public void MarkovNames_FollowTheSamplesWithoutRepeats()
        {
            // Order 2: "AB" is too short to be a sample; "ABCD" gives AB->C, BC->D and a start at
            // AB or BC, so only "Abcd" and "Bcd" can come out.
            string[] samples = { "ab, abcd" };

            // The third argument works as a minimum name length. At 1 both "Abcd" and "Bcd"
            // qualify; at 4 only "Abcd" does.
            MarkovNameGenerator generator = new MarkovNameGenerator(samples, 2, 1);
            string[] names = { generator.NextName, generator.NextName };
            Assert.Equal(new[] { "Abcd", "Bcd" }, names.OrderBy(_n => _n));

            // Both possible names have been given out, so asking for another throws.
            Assert.Throws<System.InvalidOperationException>(() => generator.NextName);

            // Reset forgets the names given out, so they can come again.
            generator.Reset();
            Assert.Contains(generator.NextName, names);

            MarkovNameGenerator longNames = new MarkovNameGenerator(samples, 2, 4);
            Assert.Equal("Abcd", longNames.NextName);
        }

        private static List<string> TakenCells(Grid2D _grid)
        {
            // Cells come out in GridXy order, which the expected arrays follow row by row with y
            // outer and x inner.
            return _grid.GridXy.Where(_p => !_p.free).Select(_p => _p.coord.X + "," + _p.coord.Y).ToList();
        }

        [Fact]
        public void FillCircle_TakesTheRowsOfTheCircle_ThePoolThenHoldsTheFreeCells()
        {
            Grid2D grid = new Grid2D(1f, 10, 10);

            // For centre (5,5) with radius 2, row 5 takes x 3 to 6 and rows 4 and 6 take x 4 to 6,
            // which is 10 cells in all.
            grid.FillCircle(5, 5, 2, 10, 10);

            Assert.Equal(new[] { "4,4", "5,4", "6,4", "3,5", "4,5", "5,5", "6,5", "4,6", "5,6", "6,6" }, TakenCells(grid));

            // The pool starts with one stale entry. After two updates it holds exactly the 90 free
            // cells of the 100, so each update replaces the contents rather than adding to them.
            System.Collections.ArrayList pool = new System.Collections.ArrayList { grid.GridXy[0] };
            grid.UpdateGridPool(10, 10, ref pool);
            grid.UpdateGridPool(10, 10, ref pool);
            Assert.Equal(90, pool.Count);
            Assert.All(pool.Cast<GridPoint>(), _p => Assert.True(_p.free));
        }

        [Fact]
        public void FillCircle_IsClippedAtTheGridEdges()
        {
            Grid2D left = new Grid2D(1f, 10, 10);
            // At x 0 the cells left of the grid are dropped, leaving columns 0 and 1 in rows 4 to
            // 6.
            left.FillCircle(0, 5, 2, 10, 10);
            Assert.Equal(new[] { "0,4", "1,4", "0,5", "1,5", "0,6", "1,6" }, TakenCells(left));

            Grid2D right = new Grid2D(1f, 10, 10);
            right.FillCircle(9, 5, 2, 10, 10);
            Assert.Equal(new[] { "8,4", "9,4", "7,5", "8,5", "9,5", "8,6", "9,6" }, TakenCells(right));

            Grid2D bottom = new Grid2D(1f, 10, 10);
            bottom.FillCircle(5, 0, 2, 10, 10);
            Assert.Equal(new[] { "3,0", "4,0", "5,0", "6,0", "4,1", "5,1", "6,1" }, TakenCells(bottom));
        }
    }
}
