/*
 * Records per-step training progress in the selected user's offline data and writes the whole data
 * set back after every change. Both methods find the order for the currently selected training by
 * TrainingOid, then find or create the StepProgressData for the given step oid before updating it.
 * LogStepProgress marks the step InProgress and makes it the order's LastStep. LogStepCompletition
 * marks the step Done and stores its start and end times.
 */
using System;
using CommonLib.Enums;
using Sfb.Shared.Offline.Helper;
using Sfb.Shared.Offline.Progress;


namespace InstructorApp
{
    /// <summary>
    /// The InstructorApp Controller providing everything for the used client application with this interface
    /// Implements the <see cref="CommonWPFLib.ModelView.Controller.IController" />
    /// </summary>
    /// <seealso cref="CommonWPFLib.ModelView.Controller.IController" />
    public partial class Instructor
    {
        /// <summary>
        /// Logs the step completition.
        /// </summary>
        /// <param name="oid">The oid.</param>
        /// <param name="start">The start.</param>
        public void LogStepCompletition(int oid, DateTime start)
        {
            this.Log.Debug($"Loading offline Order Definition");
            // Find returns null when no order has this TrainingOid, which is turned into an
            // exception. With no order selected, the access to CurrentlySelectedOrder itself
            // throws.
            var order = this.OfflineUserData.Orders.Find(eOrder => eOrder.Training.TrainingOid == this.OrderListViewModel.CurrentlySelectedOrder.TrainingData.TrainingOid);
            if (order == null)
            {
                throw new NullReferenceException("Order not found in the offlineData definition");
            }

            this.Log.Debug($"Searching Step Progress Definition for Oid: {oid}");
            // The lookup runs before any insert, so repeated calls for the same step update one
            // entry instead of adding duplicates.
            var stepProgress = order.TrainingProgress.Find(sd => sd.StepOid == oid);
            if (stepProgress == null)
            {
                stepProgress = new StepProgressData { StepOid = oid, TrainingOid = order.Training.TrainingOid};
                order.TrainingProgress.Add(stepProgress);
            }

            this.Log.Debug($"Set Progress status to Achieved");
            // TimeStamp and End come from two separate UtcNow reads and can differ by a few ticks.
            // Start is stored exactly as passed, without conversion to UTC.
            stepProgress.ProgressStatus = Status.Done;
            stepProgress.TimeStamp = DateTime.UtcNow;
            stepProgress.Start = start;
            stepProgress.End = DateTime.UtcNow;
            // Each call saves the complete offline user data, not just the changed step.
            OfflineUserDataHelper.SaveUserData(this.OfflineUserData);
        }

        /// <summary>
        /// Logs the step progress.
        /// </summary>
        /// <param name="oid">The oid.</param>
        public void LogStepProgress(int oid)
        {
            this.Log.Debug($"Loading offline Order Definition");
            var order = this.OfflineUserData.Orders.Find(eOrder => eOrder.Training.TrainingOid == this.OrderListViewModel.CurrentlySelectedOrder.TrainingData.TrainingOid);
            if (order == null)
            {
                throw new NullReferenceException("Order not found in the offlineData definition");
            }

            this.Log.Debug($"Searching Step Progress Definition for Oid: {oid}");
            var stepProgress = order.TrainingProgress.Find(sd => sd.StepOid == oid);
            if (stepProgress == null)
            {
                stepProgress = new StepProgressData { StepOid = oid, TrainingOid = order.Training.TrainingOid };
                order.TrainingProgress.Add(stepProgress);
            }

            this.Log.Debug($"Set Progress status to Started");
            stepProgress.ProgressStatus = Status.InProgress;
            stepProgress.TimeStamp = DateTime.UtcNow;
            // Only starting a step changes LastStep; completing it leaves LastStep on the step
            // last started.
            order.LastStep = stepProgress;
            OfflineUserDataHelper.SaveUserData(this.OfflineUserData);
        }
    }
}
