/*
 * Bindable code-and-name pair whose setters raise change notifications only when the new value
 * differs from the stored one.
 */
namespace TalviTix.Core.ViewModels.Domain
{
    using Prism.Mvvm;

    public class StateViewModel : BindableBase
    {
        private string code;
        private string name;

        public string Code
        {
            get => this.code;
            set
            {
                if (Equals(this.code, value))
                {
                    return;
                }

                this.code = value;
                this.OnPropertyChanged(nameof(this.Code));
            }
        }

        public string Name
        {
            get => this.name;
            set
            {
                if (Equals(this.name, value))
                {
                    return;
                }

                this.name = value;
                this.OnPropertyChanged(nameof(this.Name));
            }
        }

        /// <summary>
        /// Anything that formats this object as text, such as a list using ToString, shows Code
        /// rather than Name; a null Code returns null.
        /// </summary>
        public override string ToString()
        {
            return this.Code;
        }
    }
}
