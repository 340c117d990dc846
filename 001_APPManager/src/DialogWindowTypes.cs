namespace APPManager
{
    /// <summary>DialogWindow types the risk settings page names: a value under its minimum or over its maximum ([VALUE] in the message).</summary>
    public static class DWType
    {
        public const int Risk_value_small_error = 1001;
        public const int Risk_value_big_error = 1002;
    }

    /// <summary>DialogWindow types of the account-group pages' questions.</summary>
    public static class QuestionType
    {
        public const int DeleteGroup = 1003;
        public const int EditGroupAmount = 1004;
        public const int ImportErrorFormat = 1005;
    }
}
