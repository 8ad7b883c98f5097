namespace AvatAAAH.Logic.Stage {
    /// <summary>
    /// Stage states
    /// </summary>
    public enum StageState {
        /// <summary>
        /// The stage has just been created,
        /// but it hasn't finished its initialization
        /// yet.
        /// </summary>
        Created,
        /// <summary>
        /// The stage is playing.
        /// </summary>
        Playing,
        /// <summary>
        /// The stage is finishing (leaving).
        /// </summary>
        Finishing,
        /// <summary>
        /// The stage has finished (totally left).
        /// </summary>
        Finished,
        /// <summary>
        /// The stage is starting (entering).
        /// </summary>
        Starting,
        /// <summary>
        /// The stage is paused (it doesn't react to
        /// any input).
        /// </summary>
        Paused
    }
}
