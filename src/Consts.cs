namespace AddinExpress.AddIns.xlFindBrokenLinks
{
    /// <summary>
    /// Texts shared by the module and the task pane.
    /// </summary>
    internal static class Consts
    {
        public const string msgProtectViewMode = "The workbook is open in Protected View.\n\nPlease click Enable Editing first, then start Find Broken Links for Microsoft Excel again.";
        public const string HelpFilename = "xlFindBrokenLinks.chm";

        // Tooltips of the node buttons for a disk, a folder and a workbook.
        public const string btnSetAsRightValue1 = "Select disk";
        public const string btnSetAsRightValue2 = "Select folder";
        public const string btnSetAsRightValue3 = "Select workbook";
    }
}
