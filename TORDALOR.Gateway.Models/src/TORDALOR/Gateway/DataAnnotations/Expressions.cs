namespace TORDALOR.Gateway.DataAnnotations
{
    /// <summary>
    /// Validation patterns used by the text attributes. All except MultipleEmailAddresses repeat
    /// {0,} and so accept an empty string. MultipleEmailAddresses needs at least one address; a
    /// semicolon and spaces may follow each address, and the last label after the final dot must be
    /// 2 to 4 word characters.
    /// </summary>
    public static class Expressions
    {
        public const string SimpleText = "^[\\w'\\-\\s\\.,#\\/]{0,}$";
        public const string ExtendedText = "^([\\*\\.\\,\\:\\;\\|\\=\\+\\^\\-\\'\\$\\w\\s\\#\\!\\$\\?\\%\\&\\/\\\\]){0,}$";
        public const string MultipleEmailAddresses = "^([\\w!#$%&'*+/=?^_`{|}~-]+(?:\\.[\\w!#$%&'*+/=?^_`{|}~-]+)*@(?:\\w(?:[\\w-]*\\w)?\\.)+(?:[\\w]{2,4})(;( )*)?)+$";
        public const string Template = "^([\\.\\,\\:\\;\\-\\'\\$\\w\\s\\#\\!\\$\\?\\%\\&\\/\\\\]|(\\<\\#)|(\\#\\>)){0,}$";
    }
}
