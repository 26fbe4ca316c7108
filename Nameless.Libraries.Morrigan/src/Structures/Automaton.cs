using System.Collections.Generic;
using Nameless.Libraries.Yggdrasil.Lilith;

namespace Nameless.Libraries.Morrigan.Structures
{

    /// <summary>
    /// A generic finite state automaton.
    /// </summary>
    public class Automaton<T>
    {
        private const string NAMESPACE = "Nameless.Libraries.Morrigan.Structures";
        private const string CLASSNAME = "Automaton";
        private const string VERSION   = "1.0.0";
        private const string ERRORSTATE = "STATE_ERROR";

        /// <summary>
        /// GET. Yggdrasil's definition for the class.
        /// </summary>
        public NamelessDefinition ClassDefinition
        {
            get { return clDef; }
        }

        private NamelessDefinition clDef;

        /// <summary>
        /// GET. The index of states and their respective transition functions.
        /// </summary>
        public Dictionary<int, AutomatonState<T>> MatrixTransition
        {
            get { return matrixTransition; }
        }

        // The states index and their respective transition functions
        private Dictionary<int, AutomatonState<T>> matrixTransition;
        private List<string> err;
        /// <summary>
        /// GET. The list of exceptions generated during execution.
        /// </summary>
        public List<string> Errors
        {
            get { return err; }
        }

        /// <summary>
        /// Constructor del automata.
        /// </summary>
        /// <param name="InitialState">Initial state.</param>
        public Automaton(AutomatonState<T> InitialState , string errorStateMsg)
        {
            clDef = new NamelessDefinition(NAMESPACE, CLASSNAME, VERSION);
            clDef.SetMethodName("Automaton()::Constructor");
            matrixTransition = new Dictionary<int, AutomatonState<T>>();

            // Insert the initial state and the error state.
            InitialState.Type = StateType.Start;
            // Evaluate always starts from index 0, so the initial state must have index 0 for a
            // run to begin where expected.
            Add(InitialState);
            // The error state always has index -1 and uses ErrorTransaction, which keeps returning
            // -1.
            AutomatonState<T> errState = new AutomatonState<T>(-1 , ErrorTransaction , errorStateMsg , ERRORSTATE);
            errState.Type = StateType.Error;
            // Add lets index -1 through to Dictionary.Add, so adding a second state with index -1
            // throws instead of replacing.
            Add(errState);

            err = new List<string>();
        }

        /// <summary>
        /// Inserta un estado en la tabla de estados y sus transiciones.
        /// </summary>
        /// <param name="state">Estado a insertar</param>
        public void Add(AutomatonState<T> state)
        {
            // Evitando un estado duplicado..
            if (matrixTransition.ContainsKey(state.Index) && state.Index != -1)
            {
                matrixTransition[state.Index] = state;
            }
            else
            {
                matrixTransition.Add(state.Index, state);
            }
        }

        /// <summary>
        /// Runs the automaton checking the token list.
        /// </summary>
        /// <param name="TokenList">The list of tokens to check.</param>
        public void Evaluate(params T[] TokenList)
        {
            // Runs always start at state 0, not at whatever state was marked Start.
            int nextState = 0;
            AutomatonState<T> state;
            
            // read all different tokens given
            foreach (T token in TokenList)
            {
                try
                {
                    // An index with no state throws KeyNotFoundException, which the general catch
                    // turns into an error entry and a jump to -1.
                    state = matrixTransition[nextState];
                    
                    if(state.Type == StateType.Normal || state.Type == StateType.Start)
                    {
                        nextState = state.Run(token);
                    } else if(state.Type == StateType.Error)
                    {
                        // Once in the error state the remaining tokens are skipped; the error list
                        // keeps only the first failure.
                        break;
                    } else
                    {
                        // States of type End run the transition but ignore its result, so the
                        // automaton stays in that state for every later token.
                        state.Run(token);
                    }
                } catch (DarknessIllusionException exc)
                {
                    // A failing transition sends the next token to the error state, which stops
                    // the loop on that token.
                    nextState = -1;
                    Errors.Add(exc.Message);
                } catch (System.Exception e)
                {
                    nextState = -1;
                    Errors.Add(e.Message);
                }
            }
        }

        /// <summary>
        /// Run this method when the state to run is not found.
        /// </summary>
        /// <param name="token">The token that caused the error.</param>
        /// <returns>Error state index.</returns>
        public virtual int ErrorTransaction(T token)
        {
            return -1;
        }

    }
}
