namespace BRASATEC.Application
{
    /// <summary>
    /// Shows the progress of a long operation and lets the user cancel it.
    /// </summary>
    public interface IProgressMeter
    {
        /// <summary>
        /// Sets the range of the positions and the step between them.
        /// </summary>
        void SetParameters(int minimum, int maximum, int step);

        void EnableVisualProgress(bool enable);

        void EnableCancel(bool enable);

        void Begin();

        void SetPosition(int position, string message);

        /// <summary>
        /// Returns true once the user has asked to cancel.
        /// </summary>
        bool CheckForCancel();

        void End();
    }
}
