/*
 * Wraps a WPF PointLight so its constant attenuation, linear attenuation and range can be bound.
 * Each property reads from and writes straight to the light, and each setter raises
 * PropertyChanged afterwards, even when the value is unchanged.
 */
using System.ComponentModel;
using System.Windows.Media.Media3D;

namespace TACPCALibrary.Utilities3D
{
    /// <summary>
    /// A point light whose attenuation and range can be bound; every change writes through to the light.
    /// </summary>
    public class PointLightToBind : INotifyPropertyChanged
    {
        #region Constructor

        public PointLightToBind(PointLight light, double constantAttenuation, double linearAttenuation, double range)
        {
            // Light must be set before the other three because their setters write through it. The
            // constructor's own notifications reach no handler, as none can be attached yet.
            this.Light = light;
            this.ConstantAttenuation = constantAttenuation;
            this.LinearAttenuation = linearAttenuation;
            this.Range = range;
        }

        #endregion

        #region Properties

        public PointLight Light { get; private set; }

        public double ConstantAttenuation
        {
            // The value lives only on the light, so a change made to the light directly shows up
            // here but raises no PropertyChanged.
            get { return this.Light.ConstantAttenuation; }
            set
            {
                this.Light.ConstantAttenuation = value;
                this.OnPropertyChanged("ConstantAttenuation");
            }
        }

        public double LinearAttenuation
        {
            get { return this.Light.LinearAttenuation; }
            set
            {
                this.Light.LinearAttenuation = value;
                this.OnPropertyChanged("LinearAttenuation");
            }
        }

        public double Range
        {
            get { return this.Light.Range; }
            set
            {
                this.Light.Range = value;
                this.OnPropertyChanged("Range");
            }
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // Copying the handler to a local keeps a handler removed between the null check and
            // the call from leaving a null delegate to invoke.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
