using System;

namespace Pelbenor.Platform
{
    public class TransformProgressEventArgs : EventArgs
    {
        public string CurrentOperation { get; set; }
        /// <summary>Percent done, 0 to 100.</summary>
        public int Progress { get; set; }
    }

    /// <summary>Base of the transformers that report progress while they load from V3.</summary>
    public abstract class ProgressReportingTransformerBase
    {
        public event EventHandler<TransformProgressEventArgs> TransformProgressChanged;

        /// <summary>With maxStep the progress is step of maxStep; without it step is the percent.</summary>
        protected void OnTransformProgressChanged(string currentOperation, int step = 0, int maxStep = 0)
        {
            int progress = maxStep > 0 ? step * 100 / maxStep : step;
            TransformProgressChanged?.Invoke(this, new TransformProgressEventArgs { CurrentOperation = currentOperation, Progress = Math.Max(0, Math.Min(100, progress)) });
        }
    }
}
