namespace Nameless.Libraries.HoukagoTeaTime.Mio.Structures
{
    /// <summary>
    /// The flags of a layer: frozen, hidden, locked and off.
    /// </summary>
    public class LayerStatus
    {
        #region Properties
        public bool IsFrozen { get; set; }
        public bool IsHidden { get; set; }
        public bool IsLocked { get; set; }
        public bool IsOff { get; set; }
        #endregion

        #region Public Methods
        /// <summary>
        /// The status of a layer that can be seen, selected and edited: every flag off.
        /// </summary>
        public static LayerStatus Functional()
        {
            return new LayerStatus();
        }
        #endregion
    }
}
