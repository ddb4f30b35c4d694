/*
 * Holds five font sizes and an InstallVM for a page to bind to, and reports font size changes
 * through INotifyPropertyChanged. Each size is exposed as a double but kept in an int field, so a
 * setter truncates toward zero before storing. It then always raises PropertyChanged, even when
 * the stored value is unchanged.
 */
using Contract;

namespace LocoOperator.Models
{
    public class PageModel : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public double SmallFontSize
        {
            get
            {
                return _smallFontSize;
            }
            set
            {
                // Example: setting 12.7 stores 12, and the getter then returns 12.0, not 12.7.
                _smallFontSize = (int)value;
                this.PropertyChanged?.Invoke(this, 
                    new System.ComponentModel.PropertyChangedEventArgs("SmallFontSize"));
            }
        }

        public double MediumFontSize
        {
            get
            {
                return _mediumFontSize;
            }
            set
            {
                _mediumFontSize = (int)value;
                this.PropertyChanged?.Invoke(this, 
                    new System.ComponentModel.PropertyChangedEventArgs("MediumFontSize"));
            }
        }

        public double LargeFontSize
        {
            get
            {
                return _largeFontSize;
            }
            set
            {
                _largeFontSize = (int)value;
                this.PropertyChanged?.Invoke(this, 
                    new System.ComponentModel.PropertyChangedEventArgs("LargeFontSize"));
            }
        }

        public double HugeFontSize
        {
            get
            {
                return _hugeFontSize;
            }
            set
            {
                _hugeFontSize = (int)value;
                this.PropertyChanged?.Invoke(this, 
                    new System.ComponentModel.PropertyChangedEventArgs("HugeFontSize"));
            }
        }

        public double JumboFontSize
        {
            get
            {
                return _jumboFontSize;
            }
            set
            {
                _jumboFontSize = (int)value;
                this.PropertyChanged?.Invoke(this, 
                    new System.ComponentModel.PropertyChangedEventArgs("JumboFontSize"));
            }
        }

        /// <summary>
        /// Plain auto-property that raises no PropertyChanged, so bindings are not told when it is
        /// replaced.
        /// </summary>
        public InstallVM Install { get; set; }

        /// <summary>
        /// Defaults rise from small to jumbo; the getters return these until a setter runs.
        /// </summary>
        private int _smallFontSize = 8;

        private int _mediumFontSize = 12;

        private int _largeFontSize = 16;

        private int _hugeFontSize = 26;

        private int _jumboFontSize = 36;
    }
}
