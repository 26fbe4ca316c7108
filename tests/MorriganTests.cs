/*
 * Checks, in memory, a table that turns its cells into strings and a tree of nodes that reports
 * type, depth, siblings and index. It also covers a read-only node that refuses changes and a
 * state machine that follows tokens and records an error message.
 */
using Nameless.Libraries.Morrigan;
using Nameless.Libraries.Morrigan.Structures;
using Xunit;

namespace LANTANIA.Tests
{
    public class MorriganTests
    {
        [Fact]
        public void TableKeepsTitlesAsRowZeroAndFormatsCells()
        {
            // The first argument is the title, and the rest name the columns, which GetStringData
            // places in row 0 above the data rows.
            Table table = new Table("Lotes", "Lote", "Area");
            Row row = table.AddRow(1, 250.5);
            row.Data[1].FormatStringCell = data => ((double)data).ToString("0.00") + " m2";
            string[,] matrix = table.GetStringData();
            Assert.Equal(2, matrix.GetLength(0));
            Assert.Equal("Lote", matrix[0, 0]);
            Assert.Equal("1", matrix[1, 0]);
            Assert.Equal("250.50 m2", matrix[1, 1]);
            // One value for two columns is refused. The outer message names the failed insertion,
            // and the inner one names the column-count mismatch.
            var error = Assert.Throws<DarknessIllusionException>(() => table.AddRow(1));
            Assert.Equal("Hubo un error al insertar una fila en la tabla.", error.Message);
            Assert.Equal("Los datos no coinciden con la cantidad de columnas en la tabla.", error.InnerException.Message);
        }

        [Fact]
        public void TreeNodesKnowTheirPlace()
        {
            Tree tree = new Tree(new NodeData("root"));
            Node a = tree.Root.AddChild(new Node(new NodeData(5)));
            Node b = tree.Root.AddChild(new Node(new NodeData(6)));
            Node c = tree.Root.AddChild(new Node(new NodeData(7)));
            Node leaf = a.AddChild(new Node(new NodeData("leaf")));
            Assert.Equal(NodeType.Root, tree.Root.Type);
            Assert.Equal(NodeType.Branch, a.Type);
            Assert.Equal(NodeType.Leaf, leaf.Type);
            Assert.Equal(2, leaf.Depth);
            // Depth counts edges from the root: root to a to leaf is 2, which is also the root's
            // height.
            Assert.Equal(2, tree.Root.Height);
            Assert.Equal(new[] { b, c }, a.Siblings);
            Assert.False(a.OnlyChild);
            Assert.True(leaf.OnlyChild);
            Assert.Equal(new[] { a, b, c }, new System.Collections.Generic.List<Node>(tree.Root));
            Assert.Equal(-1, tree.Root.ChildIndex);
            Assert.Same(b, tree.Root[b.ChildIndex]);
            // Contains and Remove match by node data, so a new node holding 5 finds child a; the
            // remaining children are renumbered 0 and 1.
            Assert.True(tree.Root.Contains(new Node(new NodeData(5))));
            Assert.True(tree.Root.Remove(new Node(new NodeData(5))));
            Assert.Equal(new[] { b, c }, tree.Root.Children);
            Assert.False(tree.Root.Contains(new Node(new NodeData(5))));
            Assert.Equal(new[] { 0, 1 }, new[] { b.ChildIndex, c.ChildIndex });
            Assert.True(a.Remove(leaf));
            Assert.Equal(0, a.Count);
        }

        [Fact]
        public void ReadOnlyNodeRefusesChanges()
        {
            // The second argument marks the node read-only, so adding or clearing children then
            // throws.
            Node node = new Node(new NodeData(1), true);
            var error = Assert.Throws<DarknessIllusionException>(() => node.AddChild(new Node(new NodeData(2))));
            Assert.Equal("El nodo es de solo lectura, por lo tanto no es posible escribir en el.", error.Message);
            Assert.Throws<DarknessIllusionException>(() => node.Clear());
        }

        [Fact]
        public void AutomatonRunsTokensAndStopsInTheErrorState()
        {
            // Each state returns the next state's number for an accepted token or throws; the
            // error message is the state's own text.
            AutomatonState<char> start = new AutomatonState<char>(0, t => char.IsDigit(t) ? 1 : throw new System.FormatException(), "Se esperaba un digito");
            AutomatonState<char> digits = new AutomatonState<char>(1, t => t == '-' ? 0 : throw new System.FormatException(), "Se esperaba un guion");
            Automaton<char> automaton = new Automaton<char>(start, "Error");
            automaton.Add(digits);
            Assert.Same(digits, automaton.MatrixTransition[1]);
            // Tokens 1, -, 2 go through states 0, 1, 0, 1 with no error. Tokens 1, 2, 3 fail at 2
            // in state 1, and only the guion error is recorded, with none added for 3.
            automaton.Evaluate('1', '-', '2');
            Assert.Empty(automaton.Errors);
            automaton.Evaluate('1', '2', '3');
            Assert.Equal(new[] { "Se esperaba un guion" }, automaton.Errors);
        }
    }
}
