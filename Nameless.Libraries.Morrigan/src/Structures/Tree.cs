using Nameless.Libraries.Yggdrasil.Lilith;

namespace Nameless.Libraries.Morrigan.Structures
{
    /// <summary>
    /// A custom made tree, not based on generic types.
    /// </summary>
    public class Tree
    {
        private const string NAMESPACE = "Nameless.Libraries.Morrigan.Structures";
        private const string CLASSNAME = "Tree";
        private const string VERSION   = "1.0.0";

        /// <summary>
        /// GET. Yggdrasil's definition for this class.
        /// </summary>
        public NamelessDefinition ClassDefinition
        {
            get { return clDef; }
        }

        private NamelessDefinition clDef;

        /// <summary>
        /// GET. The root of the tree. This is a one-access node.
        /// </summary>
        public Node Root
        {
            get { return root; }
        }

        private Node root;

        /// <summary>
        /// Constructor de la clase arbol.
        /// </summary>
        /// <param name="initialContent"></param>
        public Tree(NodeData initialContent)
        {
            // Only the root is held; every other node is reached through its Children.
            clDef = new NamelessDefinition(NAMESPACE, CLASSNAME, VERSION);
            clDef.SetMethodName("Tree()::Constructor");
            // The root has no parent, which is what makes its Type report Root.
            root = new Node(initialContent);
        }
    }
}
