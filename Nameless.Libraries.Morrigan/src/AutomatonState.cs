using Nameless.Libraries.Yggdrasil.Lilith;

namespace Nameless.Libraries.Morrigan
{
    /// <summary>
    /// Type of the automaton state.
    /// </summary>
    public enum StateType : int
    {
        Start = 1,
        End = 2,
        Error = 3,
        Normal = 4
    }
}

namespace Nameless.Libraries.Morrigan.Structures
{
    /// <summary>
    /// A generic automaton state.
    /// </summary>
    public class AutomatonState<T>
    {
        private const string NAMESPACE = "Nameless.Libraries.Morrigan.Structures";
        private const string CLASSNAME = "AutomatonState";
        private const string VERSION   = "1.0.0";

        /// <summary>
        /// GET. The definition for the class automated by Yggdrasil.
        /// </summary>
        public NamelessDefinition ClassDefinition
        {
            get { return clDef; }
        }

        private NamelessDefinition clDef;

        /// <summary>
        /// Transition delegate function.
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public delegate int Transition(T token);

        //Private variables
        private int index;
        private string name;
        private string exceptionMessage;
        private Transition trAction;
        
        /// <summary>
        /// GET. State's type
        /// </summary>
        public StateType Type;

        /// <summary>
        /// GET. State's index
        /// </summary>
        public int Index
        {
            get { return index; } 
        }

        /// <summary>
        /// GET. State's name.
        /// </summary>
        public string Name
        {
            get { return name;  }
        }

        /// <summary>
        /// Constructor del estado.
        /// </summary>
        /// <param name="stateIndex">Índice del estado</param>
        /// <param name="action">Caracter de transición de ese estado en base a este.</param>
        public AutomatonState(int stateIndex , Transition action,  string excMsg , string stateName = "")
        {
            clDef = new NamelessDefinition(NAMESPACE, CLASSNAME, VERSION);
            clDef.SetMethodName("AutomatonState()::Constructor");
            exceptionMessage = excMsg;
            index            = stateIndex;
            name             = stateName;
            trAction         = action;
            // New states are Normal; Automaton changes the type of the initial and error states
            // itself.
            Type             = StateType.Normal;
        }

        /// <summary>
        /// Ejecuta una acción con los parámetros dados.
        /// </summary>
        /// <returns>Nuevo estado en base a la transición.</returns>
        public int Run(T token)
        {
            ClassDefinition.SetMethodName("Run:T");
            try
            {
                // The returned value is the index of the next state, looked up in the automaton's
                // dictionary.
                return trAction(token);
            } catch (System.Exception e)
            {
                // Any failure in the transition is wrapped with this state's message, which
                // becomes the text saved in the automaton's error list.
                throw new DarknessIllusionException(exceptionMessage, e);
            }
        }
    }
}
