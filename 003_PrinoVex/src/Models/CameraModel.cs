using PrinoVex.Core;
using PrinoVex.Services;

namespace PrinoVex.Models
{
    /// <summary>
    /// Camera model.
    /// </summary>
    public class CameraModel
    {
        #region Properties

        /// <summary>
        /// Gets or sets the label.
        /// </summary>
        /// <value>
        /// The label.
        /// </value>
        public string Label { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the camera information from which this model was constructed.
        /// </summary>
        /// <value>The camera info.</value>
        public Camera.MAUI.CameraInfo CameraInfo { get; set; }
        #endregion
    }
}
