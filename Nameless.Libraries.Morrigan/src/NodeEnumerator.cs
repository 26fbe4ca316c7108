using Nameless.Libraries.Yggdrasil.Lilith;
using System.Collections;
using System.Collections.Generic;

namespace Nameless.Libraries.Morrigan
{

    /// <summary>
    /// Node children enumerator.
    /// </summary>
    public class NodeEnumerator : IEnumerator<Node> , System.IDisposable , System.Collections.IEnumerator
    {
        
        private const string NAMESPACE = "Nameless.Libraries.Morrigan";
        private const string CLASSNAME = "NodeEnumerator";
        private const string VERSION = "1.0.0";

        /// <summary>
        /// GET. Yggdrasil's Definition for this class.
        /// </summary>
        public NamelessDefinition ClassDefinition
        {
            get { return clDef; }
        }

        private NamelessDefinition clDef;
        private Node[] children;
        private int currentIndex;
        private Node currentChild;

        /// <summary>
        /// GET. The current child node being iterated.
        /// </summary>
        public Node Current
        {
            get { return currentChild; }
        }

        object IEnumerator.Current
        {
            get { return Current; }
        }

        Node IEnumerator<Node>.Current
        {
            get { return Current; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="childCollection"></param>
        public NodeEnumerator(Node[] childCollection)
        {
            clDef = new NamelessDefinition(NAMESPACE, CLASSNAME, VERSION);
            clDef.SetMethodName("NodeEnumerator()::Constructor");
            // The array is held, not copied; Node builds a new array on each add or remove, so a
            // running enumeration keeps seeing the old children.
            children = childCollection;
            currentIndex = -1;
            currentChild = null;
        }

        /// <summary>
        /// Moves to the next child node.
        /// </summary>
        /// <returns></returns>
        public bool MoveNext()
        {
            // The index keeps rising past the end, so further calls still return false.
            if (++currentIndex >= children.Length) return false;
            currentChild = children[currentIndex];
            return true;
        }

        /// <summary>
        /// Resets the index.
        /// </summary>
        public void Reset()
        {
            // Current is not cleared on Reset and keeps the last child until MoveNext is called
            // again.
            currentIndex = -1;
        }

        /// <summary>
        /// Disposes of the node enumerator.
        /// </summary>
        void System.IDisposable.Dispose()
        {
        }
    }
}
