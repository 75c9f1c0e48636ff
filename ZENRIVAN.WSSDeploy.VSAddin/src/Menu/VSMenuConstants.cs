/*
 * Holds fixed identifiers of IDE command bars as definitions, each made of a name, a command group
 * GUID and a numeric ID.
 */
namespace ZENRIVAN.WSSDeploy.VSAddin.Menu
{
    using System;

    /// <summary>
    /// All seven entries share one GUID and differ only in ID, so the ID is what tells them apart.
    /// </summary>
    class VSMenuConstants
    {
        public static readonly MenuItemDefinition ProjectSolutionContextMenus = new MenuItemDefinition(
            "Project and Solution Context Menus", "D309F791-903F-11D0-9EFC-00A0C911004F", 1173);

        public static readonly MenuItemDefinition ProjectContextMenu = new MenuItemDefinition(
            "Project", "D309F791-903F-11D0-9EFC-00A0C911004F", 1026);

        public static readonly MenuItemDefinition SolutionContextMenu = new MenuItemDefinition(
            "Solution", "D309F791-903F-11D0-9EFC-00A0C911004F", 1043);

        public static readonly MenuItemDefinition FolderContextMenu = new MenuItemDefinition(
            "Folder", "D309F791-903F-11D0-9EFC-00A0C911004F", 1073);
            
        public static readonly MenuItemDefinition ItemContextMenu = new MenuItemDefinition(
            "Folder", "D309F791-903F-11D0-9EFC-00A0C911004F", 1072);

        public static readonly MenuItemDefinition MainBuildMenu = new MenuItemDefinition(
            "Folder", "D309F791-903F-11D0-9EFC-00A0C911004F", 140);

        public static readonly MenuItemDefinition MainToolsMenu = new MenuItemDefinition(
            "Tools", "D309F791-903F-11D0-9EFC-00A0C911004F", 133);
    }

    public class MenuItemDefinition
    {
        public uint ID;

        public string Name = string.Empty;

        public Guid GuidID = Guid.Empty;

        /// <summary>
        /// The GUID string is parsed here, so a malformed value would throw FormatException while
        /// the static fields are first initialized.
        /// </summary>
        public MenuItemDefinition(string name, string guidid, uint id)
        {
            this.Name = name;
            this.GuidID = new Guid(guidid);
            this.ID = id;
        }
    }
}
