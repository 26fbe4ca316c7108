/*
 * Reads a polyline's vertices as a square pulse wave and records one boolean per rightward
 * horizontal step: true for a high level, false for a low one. The constructor builds a six-state
 * automaton, then feeds it the deltas of the given vertices. Each transition method takes one
 * Delta, appends to or rewrites pulseList as a side effect, and returns the next state id.
 * pulseList must exist and DefineAutomaton must run before Evaluate, because the transitions write
 * to the list and the automaton field is null until then.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Nameless.Libraries.HoukagoTeaTime.Messages;
using Nameless.Libraries.HoukagoTeaTime.Ritsu.Shapes;
using Nameless.Libraries.HoukagoTeaTime.Ritsu.Utility;
using Nameless.Libraries.Morrigan.Structures;
using Nameless.Libraries.Yggdrasil.Lilith;

namespace Nameless.Libraries.HoukagoTeaTime.Ritsu.Structures
{
    public class PulseWaveDefinition
    {
        #region Private members
        private const string NAMESPACE = "Nameless.Libraries.HoukagoTeaTime.Ritsu.Shapes";
        private const string CLASSNAME = "PulseWaveDefinition";
        private const string VERSION = "1.0.0";

        NamelessDefinition clDef;
        
        /// <summary>
        /// Holds one entry per rightward horizontal delta that a transition handles, in input
        /// order; vertical deltas add nothing.
        /// </summary>
        List<bool> pulseList;
        /// <summary>
        /// Built by DefineAutomaton; null until then.
        /// </summary>
        Automaton<Delta> automaton;
        #endregion

        #region Public members

        #region Properties
        public NamelessDefinition ClassDefinition
        {
            get { return clDef; }
        }
        public List<bool> PulseListDefinition
        {
            // Returns the field itself, so callers see, and can change, the same list the
            // transitions filled.
            get { return this.pulseList; }
        }
        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public PulseWaveDefinition(Point2dCollection plVertices)
        {

           
            clDef = new NamelessDefinition(NAMESPACE, CLASSNAME, VERSION);
            clDef.SetMethodName("PulseWaveDefinition::Constructor");

            // Created before the automaton runs, since every transition that appends or rewrites
            // entries reads this field.
            this.pulseList = new List<bool>();
            
            this.DefineAutomaton();

            // Evaluation runs inside the constructor, so pulseList is already filled when the
            // object is returned.
            automaton.Evaluate(Delta.GetDeltas(plVertices).ToArray());
        }

        #endregion

        #region Static methods
        #endregion

        #region Private methods
        /// <summary>
        /// Vertical steps before the first horizontal one are skipped: the state stays 0 and
        /// nothing is recorded. The first rightward step is recorded as true provisionally, because
        /// the level of the opening run is unknown until the first vertical edge; StateS1 rewrites
        /// it if that edge rises. A leftward step, a diagonal step or a zero delta returns -1,
        /// since dx and dy both 0 fail both tests.
        /// </summary>
        private int StartS0(Delta token)
        {
            int newState = 0;

            if (token.dy == 0 && token.dx != 0)
            {
                if (token.dx < 0)
                {
                    return -1;
                }
                else
                {
                    pulseList.Add(true);
                }
                newState = 1;
            }
            else if (token.dy != 0 && token.dx == 0)
            {
                newState = 0;
            }
            else
            {
                newState = -1;
            }


            return newState;
        }

        /// <summary>
        /// Each further rightward step extends the opening run with true. A rise (dy &gt; 0) shows
        /// that the opening run was the low level, so every entry so far becomes false and the
        /// state moves to 2. A drop keeps the entries true and moves to 3. Example: right, right,
        /// up gives [true, true] and then [false, false] in state 2.
        /// </summary>
        private int StateS1(Delta token)
        {
            int newState = 0;

            if (token.dy == 0 && token.dx != 0)
            {
                if (token.dx < 0)
                {
                    return -1;
                }
                else
                {
                    pulseList.Add(true);
                }
                newState = 1;
            }
            else if (token.dy != 0 && token.dx == 0)
            {
                
                if (token.dy > 0)
                {
                    newState = 2;
                    for (int i = 0; i < this.pulseList.Count; i++)
                    {
                        pulseList[i] = false;
                    }
                }
                else if (token.dy < 0)
                {
                    newState = 3;
                }
            }
            else
            {
                newState = -1;
            }
            
            return newState;
        }

        /// <summary>
        /// State 2 follows a rise with no horizontal step since. Further upward steps stay here,
        /// while a drop returns -1. The next rightward step is the first of the high run and leads
        /// to 4.
        /// </summary>
        private int StateS2(Delta token)
        {
            int newState = 2;

            if (token.dy == 0 && token.dx != 0)
            {
                if (token.dx < 0)
                {
                    return -1;
                }
                else
                {
                    pulseList.Add(true);
                }
                newState = 4;
            }
            else if (token.dy != 0 && token.dx == 0)
            {

                if (token.dy > 0)
                {
                    newState = 2;
                }
                else if (token.dy < 0)
                {
                    newState = -1;
                }
            }
            else
            {
                newState = -1;
            }

            return newState;
        }

        /// <summary>
        /// Mirror of StateS2 for a falling edge: repeated drops stay in 3, a rise returns -1, and a
        /// rightward step starts a low run, recorded as false in state 5.
        /// </summary>
        private int StateS3(Delta token)
        {
            int newState = 3;

            if (token.dy == 0 && token.dx != 0)
            {
                if (token.dx < 0)
                {
                    return -1;
                }
                else
                {
                    pulseList.Add(false);
                }
                newState = 5;
            }
            else if (token.dy != 0 && token.dx == 0)
            {

                if (token.dy > 0)
                {
                    newState = -1;
                }
                else if (token.dy < 0)
                {
                    newState = 3;
                }
            }
            else
            {
                newState = -1;
            }

            return newState;
        }


        /// <summary>
        /// Inside a high run each rightward step adds true. Only a drop (to 3) may end the run; a
        /// rise directly after it returns -1.
        /// </summary>
        private int StateS4(Delta token)
        {
            int newState = 4;

            if (token.dy == 0 && token.dx != 0)
            {
                if (token.dx < 0)
                {
                    return -1;
                }
                else
                {
                    pulseList.Add(true);
                }
                newState = 4;
            }
            else if (token.dy != 0 && token.dx == 0)
            {

                if (token.dy > 0)
                {
                    newState = -1;
                }
                else if (token.dy < 0)
                {
                    newState = 3;
                }
            }
            else
            {
                newState = -1;
            }

            return newState;
        }


        /// <summary>
        /// Inside a low run each rightward step adds false, and only a rise (to 2) may end it.
        /// Example from S0: right, down, right, right, up, right gives [true, false, false, true],
        /// ending in state 4.
        /// </summary>
        private int StateS5(Delta token)
        {
            int newState = 5;

            if (token.dy == 0 && token.dx != 0)
            {
                if (token.dx < 0)
                {
                    return -1;
                }
                else
                {
                    pulseList.Add(false);
                }
                newState = 5;
            }
            else if (token.dy != 0 && token.dx == 0)
            {

                if (token.dy > 0)
                {
                    newState = 2;
                }
                else if (token.dy < 0)
                {
                    newState = -1;
                }
            }
            else
            {
                newState = -1;
            }

            return newState;
        }



        /// <summary>
        /// The id given to each AutomatonState matches the number its transition returns (0 to 5),
        /// which is how a returned value names the next state. State0 goes to the Automaton
        /// constructor as the start state and the other five are added after it. All six pass the
        /// same error value from Errors.
        /// </summary>
        private void DefineAutomaton()
        {
            clDef.SetMethodName("DefineAutomaton::void");

            var State0 = new AutomatonState<Delta>(0,
                                            new AutomatonState<Delta>.Transition(StartS0),
                                            Errors.ErrorDefieneS0PulseWave,
                                            "Initial State: S0"
                                         );
            var State1 = new AutomatonState<Delta>(1,
                                            new AutomatonState<Delta>.Transition(StateS1),
                                            Errors.ErrorDefieneS0PulseWave,
                                            "S1"
                                         );
            var State2 = new AutomatonState<Delta>(2,
                                            new AutomatonState<Delta>.Transition(StateS2),
                                            Errors.ErrorDefieneS0PulseWave,
                                            "S2"
                                         );
            var State3 = new AutomatonState<Delta>(3,
                                            new AutomatonState<Delta>.Transition(StateS3),
                                            Errors.ErrorDefieneS0PulseWave,
                                            "S3"
                                         );
            var State4 = new AutomatonState<Delta>(4,
                                            new AutomatonState<Delta>.Transition(StateS4),
                                            Errors.ErrorDefieneS0PulseWave,
                                            "S4"
                                         );
            var State5 = new AutomatonState<Delta>(5,
                                            new AutomatonState<Delta>.Transition(StateS5),
                                            Errors.ErrorDefieneS0PulseWave,
                                            "S5"
                                         );

            this.automaton = new Automaton<Delta>(State0, Errors.ErrorStateMsg);

            this.automaton.Add(State1);
            this.automaton.Add(State2);
            this.automaton.Add(State3);
            this.automaton.Add(State4);
            this.automaton.Add(State5);

        }
        #endregion
    }
}
