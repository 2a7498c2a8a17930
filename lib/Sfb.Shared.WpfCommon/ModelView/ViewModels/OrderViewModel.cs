using System;
using CommonLib.Enums;
using Sfb.Shared.Communication;

namespace CommonWPFLib.ModelView.ViewModels
{
    /// <summary>
    /// An order (training) of the course list. Every value is read from, and written to, the training itself.
    /// </summary>
    public class OrderViewModel : BaseViewModel
    {
        private bool isSelected;

        /// <summary>
        /// Initializes a new instance of the <see cref="OrderViewModel"/> class.
        /// </summary>
        /// <param name="trainingData">The training.</param>
        public OrderViewModel(TrainingDataMessage trainingData)
        {
            this.TrainingData = trainingData;
        }

        /// <summary>
        /// Gets the training.
        /// </summary>
        public TrainingDataMessage TrainingData { get; }

        /// <summary>
        /// Gets the training oid.
        /// </summary>
        public int? TrainingOid => this.TrainingData.TrainingOid;

        /// <summary>
        /// Gets the course oid.
        /// </summary>
        public int? CourseOid => this.TrainingData.CourseData?.ContentOid;

        /// <summary>
        /// Gets the course title.
        /// </summary>
        public string CourseTitle => this.TrainingData.CourseData?.Title;

        /// <summary>
        /// Gets the course description (RTF).
        /// </summary>
        public string CourseDescription => this.TrainingData.CourseData?.Description;

        /// <summary>
        /// Gets the start of the training period.
        /// </summary>
        public DateTime? CourseStartDate => this.TrainingData.CourseStartDate;

        /// <summary>
        /// Gets the length of the training period, in days.
        /// </summary>
        public int? PeriodDurationDays => this.TrainingData.PeriodDurationDays;

        /// <summary>
        /// Gets the payment state.
        /// </summary>
        public PaymentStatus PaymentStatus => this.TrainingData.PaymentStatus;

        /// <summary>
        /// Gets a value indicating whether the course may not be used from the customer's country.
        /// </summary>
        public bool? IsForbiddenCountry => this.TrainingData.IsForbiddenCountry;

        /// <summary>
        /// Gets or sets the folder of the offline course content.
        /// </summary>
        public string OfflineContentDataPath
        {
            get => this.TrainingData.OfflineContentDataPath;
            set
            {
                this.TrainingData.OfflineContentDataPath = value;
                this.OnPropertyChanged(() => this.OfflineContentDataPath);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the order is selected in the course list.
        /// </summary>
        public bool IsSelected
        {
            get => this.isSelected;
            set
            {
                this.isSelected = value;
                this.OnPropertyChanged(() => this.IsSelected);
            }
        }
    }
}
