/*
 * Declares the control type strings, each made of two words joined by a pipe character.
 */
namespace TalviTix.Core.Helpers
{
    public class ControlTypeConstants
    {
        /// <summary>
        /// Const values are compiled into their callers, so changing one means rebuilding that
        /// calling code.
        /// </summary>
        public const string SelectDropDown = "select|dropDown";
        public const string SelectText = "select|text";
        public const string TextService = "text|service";
        public const string SelectMultiple = "select|multiple";
        public const string SelectRadio = "select|radio";
        public const string SelectImage = "select|image";
        public const string CustomRadio = "custom|radio";
    }
}
