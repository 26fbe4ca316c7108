using Nameless.Libraries.Yggdrasil.Lilith;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Nameless.Libraries.Morrigan
{
    
    /// <summary>
    /// Type of a tree node.
    /// </summary>
    public enum NodeType : int
    {
        Leaf = 1,
        Branch = 2,
        Root = 3
    }

    /// <summary>
    /// Tree node with various children and a parent.
    /// </summary>
    public class Node : ICollection<Node> , IEnumerable<Node> , IEnumerable , IFormattable
    {
        private const string NAMESPACE = "Nameless.Libraries.Morrigan";
        private const string CLASSNAME = "Node";
        private const string VERSION   = "1.0.0";

        /// <summary>
        /// The node's children collection.
        /// </summary>
        public Node[] Children;

        /// <summary>
        /// The node's data.
        /// </summary>
        public NodeData Data;

        /// <summary>
        /// GET. Yggdrasil's definition for this class.
        /// </summary>
        public NamelessDefinition ClassDefinition
        {
            get { return clDef; }
        }

        private NamelessDefinition clDef;
        private Node parent;
        private int index;

        /// <summary>
        /// GET. The amount of children this node contains.
        /// </summary>
        public int Count
        {
            get { return Children.Length; }
        }

        /// <summary>
        /// GET/SET. The node is read only? When it's true, it disallows the adding/removal of children or clearing the node.
        /// </summary>
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// GET. The node's parent, if it is the root, this will be null
        /// </summary>
        public Node Parent
        {
            get { return parent; }
        }

        /// <summary>
        /// GET. The node type.
        /// </summary>
        public NodeType Type
        {
            get
            {
                // Type is derived each time from parent and Children, so a root with no children
                // still reports Root, not Leaf.
                if (parent == null) return NodeType.Root;
                if (Children.Length == 0) return NodeType.Leaf;
                return NodeType.Branch;
            }
        }

        /// <summary>
        /// GET. The node's child index within the parent's collection. -1 when this is the root.
        /// </summary>
        public int ChildIndex
        {
            get { return index; }
        }

        /// <summary>
        /// GET. The node's siblings (On the same level).
        /// </summary>
        public Node[] Siblings
        {
            get
            {
                // A root has no siblings, and GetSiblings would fail on its null parent.
                if (Type == NodeType.Root) return new Node[0];
                return GetSiblings();
            }
        }

        /// <summary>
        /// GET. Is this node the only child for that parent?
        /// </summary>
        public bool OnlyChild
        {
            get { return (Type == NodeType.Root) || (parent.Children.Length == 1); }
        }

        /// <summary>
        /// GET. Children indexer.
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public Node this[int i]
        {
            get { return Children[i]; }
        }

        /// <summary>
        /// GET. The node's depth.
        /// </summary>
        public int Depth
        {
            get { return GetDepth(); }
        }

        /// <summary>
        /// GET. The node's height.
        /// </summary>
        public int Height
        {
            get { return GetHeight(); }
        }

        /// <summary>
        /// Constructor del nodo.
        /// </summary>
        /// <param name="content">The node contents.</param>
        public Node(NodeData content, bool readOnly = false)
        {
            clDef = new NamelessDefinition(NAMESPACE, CLASSNAME, VERSION);
            clDef.SetMethodName("Node()::Constructor");
            Data        = content;
            Children    = new Node[0];
            parent      = null;
            index       = -1;
            IsReadOnly  = readOnly;
        }

        /// <summary>
        /// Adds a child to the node and returns it as such.
        /// </summary>
        /// <param name="item">The child to add.</param>
        /// <returns>The child node added to the node.</returns>
        public Node AddChild(Node item)
        {
            if (!IsReadOnly)
            {
                // The array is copied into a new one one slot longer, so each add costs time in
                // proportion to the child count.
                Node[] inserted = new Node[Children.Length + 1];
                for (int i = 0; i < Children.Length; i++)
                {
                    inserted[i] = Children[i];
                }
                // The added node's previous parent is not told, so a node added twice appears in
                // both children arrays.
                item.parent = this;                
                item.index  = Children.Length;                
                inserted[Children.Length] = item;
                Children = inserted;
                return Children[Children.Length - 1];
            }
            else
            {
                throw new DarknessIllusionException(Messages.SoulEraser.ReadOnly);
            }
        }

        /// <summary>
        /// Adds a child to the node and returns it as such.
        /// </summary>
        /// <param name="item">The child to add.</param>
        /// <returns>The child node added to the node.</returns>
        void ICollection<Node>.Add(Node item)
        {
            if (!IsReadOnly)
            {
                Node[] inserted = new Node[Children.Length + 1];
                for (int i = 0; i < Children.Length; i++)
                {
                    inserted[i]     = Children[i];
                }
                item.parent     = this;
                item.index      = Children.Length;                
                inserted[Children.Length] = item;
                Children        = inserted;
            }
            else
            {
                throw new DarknessIllusionException(Messages.SoulEraser.ReadOnly);
            }
        }

        /// <summary>
        /// Clears the children contained within the node. An exception is thrown when the node is read only.
        /// </summary>
        public void Clear()
        {
            if (!IsReadOnly)
            {
                // The old children are let go: they lose their parent and index.
                if (Type != NodeType.Leaf)
                {
                    foreach (Node child in Children) { child.parent = null; child.index = -1; }
                    Children = new Node[0];
                }
            } else
            {
                throw new DarknessIllusionException(Messages.SoulEraser.ReadOnly);
            }
        }

        /// <summary>
        /// Does this node contains a child with the given data?
        /// </summary>
        /// <param name="item">The data to search for.</param>
        /// <returns>The answer.</returns>
        public bool Contains(Node item)
        {
            bool retVal = false;
            for (int i = 0; i < Children.Length; i++)
            {
                // Children match on Data.Content by value, so boxed values and equal strings match.
                if (Equals(this[i].Data.Content, item.Data.Content))
                {
                    retVal = true;
                    break;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Copies the children contents to a simple array of children.
        /// </summary>
        /// <param name="array">Array to store the children in.</param>
        /// <param name="arrayIndex">Position on the array to start storing the data to.</param>
        public void CopyTo(Node[] array, int arrayIndex)
        {
            for (int i = 0; i < Children.Length; i++)
            {
                // No bounds check is done; a short array throws IndexOutOfRangeException.
                array[arrayIndex + i] = Children[i];
            }
        }

        /// <summary>
        /// Removes a child from the tree. An exception is thrown when the node is read only.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Remove(Node item)
        {
            bool removed = false;
            Node[] newChildren = new Node[Math.Max(Children.Length - 1, 0)];
            int j = 1;
            if (!IsReadOnly)
            {
                if (Contains(item))
                {
                    for (int i = 0; i < Children.Length; i++)
                    {
                        // Every child whose content matches is dropped, not only the first.
                        if (!Equals(item.Data.Content, Children[i].Data.Content))
                        {
                            newChildren[j - 1] = Children[i];
                            // Remaining children are renumbered from 0 in their new order.
                            newChildren[j - 1].index = j - 1;
                            j++;
                        }
                    }
                    // The array is shrunk when more than one child matched, e.g. 4 children with 2
                    // matches ends with length 2.
                    Array.Resize(ref newChildren, j - 1);
                    Children = newChildren;
                    removed = true;
                }
            }
            else
            {
                throw new DarknessIllusionException(Messages.SoulEraser.ReadOnly);
            }
            return removed;
        }

        /// <summary>
        /// Returns a nodeEnumerator to iterate the children.
        /// </summary>
        /// <returns></returns>
        public IEnumerator<Node> GetEnumerator()
        {
            return new NodeEnumerator(Children);
        }

        /// <summary>
        /// Returns a nodeEnumerator to iterate the children.
        /// </summary>
        /// <returns></returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return new NodeEnumerator(Children);
        }

        /// <summary>
        /// Represent the node as a string.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("Node: ");
            builder.Append(Type.ToString());
            if (Type != NodeType.Root)
            {
                // Only non-root nodes have a parent line; asking a root for its parent would fail.
                builder.Append("\nParent: ");
                builder.Append(parent.Data.ToString());
            }
            builder.Append("\nDepth: ");
            builder.Append(Depth);
            builder.Append("\nHeight: ");
            builder.Append(Height);
            builder.Append("\nChildren: ");
            builder.Append(Count);
            builder.Append("\nSiblings: ");
            builder.Append(Siblings.Length);
            builder.Append("\nContent: ");
            builder.Append(Data.Content);
            builder.Append("\n");
            return builder.ToString();
        }

        /// <summary>
        /// Applies the format operation on the object.
        /// </summary>
        /// <param name="format">The format to apply.</param>
        /// <param name="formatProvider">The format provider to use.</param>
        /// <returns>The representation of the object using the format and format provider.</returns>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            return ToString();
        }

        private Node[] GetSiblings()
        {
            List<Node> sib = new List<Node>();
            foreach(Node node in parent.Children)
            {
                // Siblings are told apart by index, so nodes sharing an index are hidden from each
                // other.
                if(node.index != index) sib.Add(node);            
            }
            return sib.ToArray();
        }

        private int GetDepth()
        {
            if (Type == NodeType.Root) return 0;
            int currentDepth = 0;
            Node temp = this;
            // Counts parent links up to the root, e.g. a grandchild of the root has depth 2.
            while (temp.Type != NodeType.Root)
            {
                currentDepth = currentDepth + 1;
                temp = temp.parent;
            }
            return currentDepth;
        }
        private int GetHeight(Node node , ref int maxHeight , int depth)
        {
            if (node.Type == NodeType.Leaf)
            {
                // Height is the largest depth of any leaf minus this node's depth, so a leaf's
                // height is 0.
                if(maxHeight <= (node.Depth - depth))
                {
                    maxHeight = node.Depth - depth;
                }
            } else
            {
                foreach(Node child in node.Children)
                {
                    maxHeight = GetHeight(child,ref maxHeight,depth);
                }
            }
            return maxHeight;
        }
        private int GetHeight()
        {
            int current = 0;
            // Depth is taken once and passed down so every leaf is measured against this node.
            return GetHeight(this,ref current, Depth);
        }
    }
}
