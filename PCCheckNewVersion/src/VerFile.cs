/*
 * Holds the four names of one pending update that CopyNewFiles collects: the marked file's name
 * and full path, and the unmarked name and full target path it is copied to.
 */
namespace PCCheckNewVersion
{
    class VerFile
    {
        private string srcFile = "";
        private string destFile = "";
        private string srcFName = "";
        private string destFName = "";


        public VerFile()
        {
        }


        public string SrcFile
        {
            get { return srcFile; }
            set { srcFile = value; }
        }

        public string DestFile
        {
            get { return destFile; }
            set { destFile = value; }
        }

        public string SrcFName
        {
            get { return srcFName; }
            set { srcFName = value; }
        }

        public string DestFName
        {
            get { return destFName; }
            set { destFName = value; }
        }

    }
}
