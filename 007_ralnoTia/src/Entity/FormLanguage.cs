namespace ralnoTia.Entity
{
    /// <summary>
    /// LanguageList.FormSlug values of menu forms, the same numbers as Enum.FormSlug.Types
    /// </summary>
    public static class FormLanguage
    {
        public enum FormTypeEnum { MENU_GROUP = 1, MODIFY_CATEGORY = 5, MODIFY = 6 }
    }
}
