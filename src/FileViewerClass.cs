using System;
using System.IO;
using System.Windows.Forms;



// http://windowsclient.net/learn/video.aspx?v=70535
// http://www.codeproject.com/Articles/4068/C-File-Browser
// http://stackoverflow.com/questions/10222358/treeview-insert-current-dicrectory
namespace ModbusEditor
    {
    /// <summary>
    /// Fills a TreeView with the ConfigFiles folder tree and its files. Both folders are relative
    /// to the working directory.
    /// </summary>
    class FileViewerClass
        {
        public TreeView MyTreeView;

        String CurrentDirRootName;
        String CurrentDirUserName;

        public FileViewerClass(TreeView InitialTreeView)
            {
            MyTreeView = InitialTreeView;

            CurrentDirRootName = "ConfigFiles";
            CurrentDirUserName = "UserFiles";
            }

        /// <summary>
        /// Leaves MyTreeView null, so PopulateTreeView does nothing for an object built this way.
        /// </summary>
        public FileViewerClass()
            {

            }




        // Populates the tree view with folders and files
        public void PopulateTreeView()
            {
            // till the tree view to avoid duplicate entries
            if (MyTreeView == null)
                return;

            // Clearing first means each call rebuilds the tree from the disk as it is now, with no
            // duplicates.
            MyTreeView.Nodes.Clear();


            if (!Directory.Exists(CurrentDirRootName))
                {
                Directory.CreateDirectory(CurrentDirRootName);
                }

            // UserFiles is created here but never added to the tree.
            if (!Directory.Exists(CurrentDirUserName))
                {
                Directory.CreateDirectory(CurrentDirUserName);
                }


            TreeNode rootNode;

            DirectoryInfo info = new DirectoryInfo(CurrentDirRootName);
            if (info.Exists)
                {
                rootNode = new TreeNode(info.Name);
                rootNode.Tag = info;

                // Subfolders are added before the root's own files, so folders are listed ahead of
                // files.
                GetSubDirectories(info.GetDirectories(), rootNode);
                MyTreeView.Nodes.Add(rootNode);

                BuildFilesInDirectory(rootNode, info);
                }

            }

        public void RefreshTreeView()
            {
            PopulateTreeView();
            }



        // Get subdirectories
        void GetSubDirectories(DirectoryInfo[] subDirs, TreeNode nodeToAddTo)
            {
            TreeNode aNode;

            // Loop through the passed folder
            foreach (DirectoryInfo subDir in subDirs)
                {
                // Sah a folder
                aNode = new TreeNode(subDir.Name, 0, 0);
                // Folder nodes keep their DirectoryInfo in Tag; file nodes carry only the full
                // path in ToolTipText.
                aNode.Tag = subDir;
                aNode.ImageKey = "folder";
                // Recursion goes as deep as the folder tree; an unreadable folder throws out of
                // the whole populate.
                DirectoryInfo[] subSubDirs = subDir.GetDirectories();
                if (subSubDirs.Length != 0)
                    {
                    // Add the new folder its subfolders
                    GetSubDirectories(subSubDirs, aNode);
                    }

                // Add this nodes to the folder node
                nodeToAddTo.Nodes.Add(aNode);

                // Add files in the directory
                BuildFilesInDirectory(aNode, subDir);
                }
            }


        // Build Files under the passed node
        void BuildFilesInDirectory(TreeNode DirectoryNode, DirectoryInfo nodeDirInfo)
            {
            // Create a node for each file
            TreeNode aFileNode;

            // Loop through the folder for files
            FileInfo[] files = nodeDirInfo.GetFiles();
            foreach (FileInfo aFile in files)
                {
                // Image index 1 marks files and 0 marks folders.
                aFileNode = new TreeNode(aFile.Name, 1, 1);
                aFileNode.ToolTipText = aFile.FullName;

                // Add the node as a child of the parent folder
                DirectoryNode.Nodes.Add(aFileNode);
                }

            }



        }
    }
