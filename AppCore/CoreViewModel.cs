/*
 * Exposes values for data binding: a trial-license flag that is queried once and then cached, and
 * the current accent and font brushes, which are read from ThemeManager on every access. It
 * implements INotifyPropertyChanged so bound views can be told when a named property changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Marketplace;


namespace AppCore
{
    public class CoreViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Null means the license has not been queried yet; after the first IsTrial read it holds
        /// that result.
        /// </summary>
        private bool? isTrial = null;
        public bool IsTrial
        {
            get
            {
                // On the first read the nullable is empty, so the license is queried and the
                // answer cached; every later read returns the cached value without another query.
                if (!isTrial.HasValue)
                {
                    var license = new LicenseInformation();
                    isTrial = license.IsTrial();
                    return isTrial.Value;
                }
                else
                {
                    return isTrial.Value;
                }
            }
        }

        #region MVVM


        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propertyName)
        {
            // Raising the event with no subscribers would throw, so it is checked for null first.
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion



        #endregion

        #region Bindings
        /// <summary>
        /// Each read takes the brush from ThemeManager's current static colors; there is no backing
        /// field.
        /// </summary>
        public SolidColorBrush AccentBrush {get {return ThemeManager.GetAccentBrush();}}
        public SolidColorBrush FontBrush { get { return ThemeManager.GetFontBrush(); } }
        #endregion
        
    }






}
