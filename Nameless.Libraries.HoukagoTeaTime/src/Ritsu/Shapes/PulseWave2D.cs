namespace Nameless.Libraries.HoukagoTeaTime.Ritsu.Shapes {
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Autodesk.AutoCAD.Geometry;
    using Autodesk.AutoCAD.Runtime;

    using Nameless.Libraries.HoukagoTeaTime.Exceptions;
    using Nameless.Libraries.HoukagoTeaTime.Ritsu.Structures;
    using Nameless.Libraries.HoukagoTeaTime.Ritsu.Utility;

    using Nameless.Libraries.Morrigan.Structures;
    using Nameless.Libraries.Yggdrasil.Lilith;

    using Acad = Autodesk.AutoCAD.DatabaseServices;

    using errors = HoukagoTeaTime.Messages.Errors;

    /// <summary>
    /// Defines the <see cref="PulseWave2D" />
    /// </summary>
    public class PulseWave2D : Geometry2D {
        #region Constants
        /// <summary>
        /// The NAMESPACE
        /// </summary>
        private const string NAMESPACE = "Nameless.Libraries.HoukagoTeaTime.Ritsu.Shapes";

        /// <summary>
        /// The CLASSNAME
        /// </summary>
        private const string CLASSNAME = "PulseWave";

        /// <summary>
        /// The VERSION
        /// </summary>
        private const string VERSION = "1.0.0";
        #endregion
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PulseWave2D"/> class.
        /// </summary>
        /// <param name="squareSize">The squareSize<see cref="Double"/></param>
        /// <param name="insPoint">The insPoint<see cref="Point2d"/></param>
        /// <param name="pulse">The pulse<see cref="bool[]"/></param>
        public PulseWave2D(Double squareSize, Point2d insPoint, params bool[] pulse)
        : base(new Point2dCollection()) {
            this.ClassDefinition = new NamelessDefinition(NAMESPACE, CLASSNAME, VERSION);
            this.ClassDefinition.SetMethodName("PulseWave::Constructor");
            // Pulses holds its own list, and every later toggle, add, insert or removal rebuilds
            // the polyline from it.
            this.Pulses = pulse.ToList();
            // This sets the field rather than WaveSize, because the setter would replay the
            // automaton before it exists.
            this.waveSize = squareSize;
            // The automaton must exist and InsPoint must be set before Evaluate, since S0 reads
            // InsPoint. Size 1 from (0,0) with {false, true, true, false} gives
            // (0,0),(1,0),(1,1),(2,1),(3,1),(3,0),(4,0).
            DefineAutomaton();
            this.InsPoint = insPoint;
            automaton.Evaluate(pulse);
        }
        #endregion
        #region Fields
        #region Public Class Fields

        /// <summary>
        /// Gets or sets the Pulses
        /// </summary>
        public List<Boolean> Pulses;
        #endregion

        #region Private Class Fields

        /// <summary>
        /// Side of each square: the width of every pulse and the height of every rise or fall.
        /// </summary>
        private Double waveSize;

        /// <summary>
        /// The InsPoint
        /// </summary>
        private Point2d InsPoint;

        /// <summary>
        /// State ids: 0 is the start, 1 is low and 2 is high.
        /// </summary>
        private Automaton<bool> automaton;
        #endregion
        #endregion
        #region Properties
        #region Public Class Properties

        /// <summary>
        /// Gets or sets the WaveSize
        /// </summary>
        public double WaveSize {
            get {
                return waveSize;
            }
            set {
                waveSize = value;
                // Resizing rebuilds every vertex from Pulses. InsPoint stays fixed, so the wave
                // grows from its start point.
                UpdateWaveLength(value);
            }
        }
        #endregion
        #endregion
        #region Methods
        #region Public Class Methods

        /// <summary>
        /// Defines the <see cref="GetPulseIndex" />
        /// </summary>
        /// <param name="selPt">The selPt<see cref="Point3d"/></param>
        /// <returns>The <see cref="int"/></returns>
        public int GetPulseIndex(Point3d selPt) {
            this.ClassDefinition.SetMethodName("GetPulseIndex::void");
            List<Segment> segments = new List<Segment>();
            int k = 0;
            // The first segment always belongs to pulse 0. At least two vertices are required.
            segments.Add(new Segment(this.VertexCollection[0], this.VertexCollection[1], selPt, k));
            for (int i = 2; i < this.VertexCollection.Count; i++) {
                // Only horizontal segments (X changes) get the next index; risers and falls are
                // skipped, so k matches the pulse index. In the example above, (1,1)-(2,1) is
                // pulse 1 and (3,0)-(4,0) is pulse 3.
                if (this.VertexCollection[i - 1].X != this.VertexCollection[i].X) {
                    k++;
                    segments.Add(new Segment(this.VertexCollection[i - 1], this.VertexCollection[i], selPt, k));
                }
            }
            // Which segment comes first is decided by Segment's ordering against selPt.
            segments.Sort();
            return segments[0].Index;
        }

        /// <summary>
        /// Defines the <see cref="GetPulse" />
        /// </summary>
        /// <param name="index">The index<see cref="int"/></param>
        /// <returns>The <see cref="Boolean"/></returns>
        public Boolean GetPulse(int index) {
            this.ClassDefinition.SetMethodName("GetPulse::Boolean");
            return this.Pulses[index];
        }

        /// <summary>
        /// Defines the <see cref="SwapPulse" />
        /// </summary>
        /// <param name="index">The index<see cref="int"/></param>
        public void SwapPulse(int index) {
            this.ClassDefinition.SetMethodName("SwapPulse::void");
            // The first segment is drawn at InsPoint's Y. Turning pulse 0 from high to low moves
            // the start down by waveSize, and low to high moves it up.
            if (index == 0 && this.Pulses[index] == true) {
                this.InsPoint = new Point2d(this.VertexCollection[0].X, this.VertexCollection[0].Y - this.waveSize);
            }
            if (index == 0 && this.Pulses[index] == false) {
                this.InsPoint = new Point2d(this.VertexCollection[0].X, this.VertexCollection[0].Y + this.waveSize);
            }
            // The flip comes after the two checks, which must read the value from before the
            // toggle.
            Pulses[index] = !Pulses[index];
            UpdateWaveLength(this.WaveSize);
        }

        /// <summary>
        /// Defines the <see cref="ScaleWave" />
        /// </summary>
        /// <param name="scaleFactor">The scaleFactor<see cref="double"/></param>
        public void ScaleWave(double scaleFactor) {
            this.ClassDefinition.SetMethodName("ScaleWave::void");
            // This goes through the property so the setter rebuilds the vertices. A factor of 2
            // doubles both width and height.
            this.WaveSize *= scaleFactor;
        }

        /// <summary>
        /// Defines the <see cref="AddPulse" />
        /// </summary>
        /// <param name="value">The value<see cref="Boolean"/></param>
        public void AddPulse(Boolean value) {
            this.ClassDefinition.SetMethodName("AddPulse::void");
            Pulses.Add(value);
            UpdateWaveLength(this.waveSize);
        }

        /// <summary>
        /// Defines the <see cref="RemovePulse" />
        /// </summary>
        /// <param name="index">The index<see cref="int"/></param>
        public void RemovePulse(int index) {
            this.ClassDefinition.SetMethodName("RemovePulse::void");
            // As in SwapPulse, the start moves to the level of the pulse that becomes the first.
            if (index == 0 && this.Pulses.Count > 1 && this.Pulses[0] != this.Pulses[1]) {
                this.InsPoint = new Point2d(this.VertexCollection[0].X, this.VertexCollection[0].Y + (this.Pulses[1] ? this.waveSize : -this.waveSize));
            }
            Pulses.RemoveAt(index);
            UpdateWaveLength(this.waveSize);
        }

        /// <summary>
        /// Defines the <see cref="InsertPulseInto" />
        /// </summary>
        /// <param name="index">The index<see cref="int"/></param>
        /// <param name="value">The value<see cref="Boolean"/></param>
        public void InsertPulseInto(int index, Boolean value) {
            this.ClassDefinition.SetMethodName("RemovePulse::void");
            // Index may range from 0 to Count. Later pulses shift one position right. A new first
            // pulse of the other level moves the start to its level, as in SwapPulse.
            if (index == 0 && this.Pulses.Count > 0 && this.Pulses[0] != value) {
                this.InsPoint = new Point2d(this.VertexCollection[0].X, this.VertexCollection[0].Y + (value ? this.waveSize : -this.waveSize));
            }
            Pulses.Insert(index, value);
            UpdateWaveLength(this.waveSize);
        }
        #endregion

        #region Public Class Statics Methods

        /// <summary>
        /// Defines the <see cref="ExtractPulseWave" />
        /// </summary>
        /// <param name="pl">The pl<see cref="Acad.Polyline"/></param>
        /// <returns>The <see cref="PulseWave2D"/></returns>
        public static PulseWave2D ExtractPulseWave(Acad.Polyline pl) {
            Point2dCollection pts;
            if (ValidatePolyline(pl, out pts)) {
                // The first segment is horizontal and one square long, so its length is the square
                // size.
                Double squareSize = pts[0].GetDistanceTo(pts[1]);
                List<Boolean> pulses = ExtractPulse(pts);
                // The wave is rebuilt from pts[0] using the extracted pulse values.
                PulseWave2D result = new PulseWave2D(squareSize, pts[0], pulses.ToArray());
                return result;
            }
            else {
                // Raised when a vertex repeats or a segment is diagonal.
                throw new Exceptions.JulietException(Messages.Errors.PolylineIsNotAPulse);
            }
        }
        #endregion
        #region Instancce Class Methods

        /// <summary>
        /// Defines the <see cref="UpdateWaveLength" />
        /// </summary>
        /// <param name="size">The size<see cref="double"/></param>
        private void UpdateWaveLength(double size) {
            this.ClassDefinition.SetMethodName("UpdateWaveLength::void");
            ResetGeometry();
            // Every edit ends here. The geometry is reset and the whole Pulses list is replayed
            // from InsPoint.
            automaton.Evaluate(this.Pulses.ToArray());
        }

        /// <summary>
        /// Defines the <see cref="ExtractPulse" />
        /// </summary>
        /// <param name="pts">The pts<see cref="Point2dCollection"/></param>
        /// <returns>The <see cref="List{bool}"/></returns>
        private static List<Boolean> ExtractPulse(Point2dCollection pts) {
            try {
                PulseWaveDefinition puldef = new PulseWaveDefinition(pts);
                return puldef.PulseListDefinition;
            }
            catch (System.Exception) {
                // Any failure in PulseWaveDefinition is reported as a polyline that is not a pulse.
                throw new Exceptions.JulietException(Messages.Errors.PolylineIsNotAPulse);
            }
        }

        /// <summary>
        /// Defines the <see cref="ValidatePolyline" />
        /// </summary>
        /// <param name="pl">The pl<see cref="Acad.Polyline"/></param>
        /// <param name="vertices">The vertices<see cref="Point2dCollection"/></param>
        /// <returns>The <see cref="Boolean"/></returns>
        private static Boolean ValidatePolyline(Acad.Polyline pl, out Point2dCollection vertices) {
            Boolean result = true;
            vertices = PointTools.Pts3Dto2D(PointTools.ExtractPolylineVertices(pl));
            Double dy0 = 0D;
            Double dx0 = 0D;
            // vertices[0] and vertices[1] are read directly, so the polyline needs at least two
            // vertices.
            Point2d ptBase = vertices[0];
            Double wsize = ptBase.GetDistanceTo(vertices[1]);
            for (int i = 1; i < vertices.Count; i++) {
                // Differences below about 0.000005 after rounding to five decimals count as zero.
                dy0 = Math.Abs(Math.Round((vertices[i - 1].Y - vertices[i].Y), 5)); //Indica si hay diferencia en la Y
                dx0 = Math.Abs(Math.Round((vertices[i - 1].X - vertices[i].X), 5)); //Indica si hay diferencia en la X

                // Each segment must be purely horizontal or purely vertical. Zero length (both
                // zero) and diagonal (both nonzero) are rejected.
                if ((dy0 == 0 && dx0 == 0) || (dy0 != 0 && dx0 != 0)) {
                    result = false;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// S0 Inicial State for the pulse wave
        /// </summary>
        /// <param name="token">pulse</param>
        /// <returns>pulse integer state</returns>
        private int StartS0(bool token) {
            ClassDefinition.SetMethodName("StartS0::int");
            int result = 0;
            // The first value only chooses the next state. Both cases draw the same segment at
            // InsPoint's height, so InsPoint.Y is the level of the first pulse.
            if (token) {
                result = 2;
            }
            else {
                result = 1;
            }
            this.VertexCollection.Add(InsPoint);
            this.VertexCollection.Add(new Point2d(InsPoint.X + this.WaveSize, InsPoint.Y));
            return result;
        }

        /// <summary>
        /// S1 Low State for the Pulse wave
        /// </summary>
        /// <param name="token">pulse</param>
        /// <returns>new state</returns>
        private int StateS1(bool token) {
            ClassDefinition.SetMethodName("S1::int");

            int result = 1;
            if (token) {
                result = 2;
                // Rise, then run. The second Add reads the point just added, so these two lines
                // must stay in this order.
                VertexCollection.Add(new Point2d(VertexCollection[VertexCollection.Count - 1].X, VertexCollection[VertexCollection.Count - 1].Y + this.WaveSize));
                VertexCollection.Add(new Point2d(VertexCollection[VertexCollection.Count - 1].X + this.WaveSize, VertexCollection[VertexCollection.Count - 1].Y));
            }
            else {
                result = 1;
                VertexCollection.Add(new Point2d(VertexCollection[VertexCollection.Count - 1].X + this.WaveSize, VertexCollection[VertexCollection.Count - 1].Y));
            }
            return result;
        }

        /// <summary>
        /// S2 high State for the pulse wave
        /// </summary>
        /// <param name="token">pulse</param>
        /// <returns>new state</returns>
        private int StateS2(bool token) {
            ClassDefinition.SetMethodName("S2::int");
            int result = 2;
            if (token) {
                result = 2;
                // High followed by high only extends the top by one square.
                this.VertexCollection.Add(new Point2d(this.VertexCollection[this.VertexCollection.Count - 1].X + this.WaveSize, this.VertexCollection[this.VertexCollection.Count - 1].Y));
            }
            else {
                result = 1;
                // Fall, then run, in the same dependent order as the rise in S1.
                this.VertexCollection.Add(new Point2d(this.VertexCollection[this.VertexCollection.Count - 1].X, this.VertexCollection[this.VertexCollection.Count - 1].Y - this.WaveSize));
                this.VertexCollection.Add(new Point2d(this.VertexCollection[this.VertexCollection.Count - 1].X + this.WaveSize, this.VertexCollection[this.VertexCollection.Count - 1].Y));
            }
            return result;
        }

        /// <summary>
        /// Defines the pulse wave automaton
        /// </summary>
        private void DefineAutomaton() {
            ClassDefinition.SetMethodName("DefineAutomaton::void");
            // These ids must match the values the state handlers return: 1 for low and 2 for high.
            AutomatonState<bool> s0 = new AutomatonState<bool>(0, StartS0, errors.ErrorDefieneS0PulseWave, "Initial State: S0");
            AutomatonState<bool> s1 = new AutomatonState<bool>(1, StateS1, errors.ErrorDefieneS1PulseWave, "Low State: S1");
            AutomatonState<bool> s2 = new AutomatonState<bool>(2, StateS2, errors.ErrorDefieneS2PulseWave, "High State: S2");
            // s0 is the start state, so the first pulse value always goes through StartS0.
            this.automaton = new Automaton<bool>(s0, errors.ErrorStateMsg);
            automaton.Add(s1);
            automaton.Add(s2);
        }
        #endregion
        #endregion
    }
}
