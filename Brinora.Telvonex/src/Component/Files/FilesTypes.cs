/*
 * Declares the selection, download, file type, attribute and command status codes of the files
 * component, plus an empty route-info region in a partial Constants class.
 */
using Brinora.Telvonex.Component;
using Brinora.Telvonex.Net;
using Brinora.Telvonex.Net.MoNet;
using Brinora.Telvonex.Util;
using Brinora.Telvonex.Resources;

namespace Brinora.Telvonex.Component.Files
{
    public sealed partial class Constants
    {
        #region Route info definitions
        #endregion
    }

    // for quick transference
    public enum DiskType : int {
        /// <summary>
        /// DESKTOP and MOSPACE are 0 and 1 here but 1 and 2 in FolderSelectedType, so never cast
        /// one enum to the other.
        /// </summary>
        DESKTOP = 0,
        MOSPACE = 1,
        LOCAL = 2
    }

    // for browsing desktop
    public enum FileSelectedType : int {
        LOCAL = 0,
        REMOTE = 1
    }

    // for browsing desktop and mospace
    public enum FolderSelectedType : int {
        LOCAL = 0,
        DESKTOP = 1,
        MOSPACE = 2
    }

    public enum DownloadType : byte {
        PREVIEW_FULL = 0,
        ORIGINAL_PARTIAL = 1,
    }

    public enum FileType : byte {
	    UNKNOWN = 0,
	    DOC = 1,
        XLS = 2,
	    TXT = 3,
	    IMG = 4,
        FOLDER = 5,
	    PARENT_DIR_IND = 6     //This is used to indicate the offset to parent dir entry
    }

    /// <summary>
    /// SHARED is 0, so these are plain values, not bit flags.
    /// </summary>
    public enum FileAttr : byte {
		SHARED = 0,
		HIDDEN = 1
	}

    public enum FileCommandStatus : byte {
        OK = 0,
        INVALID_FILE = 1,
        NOT_FOUND = 2,
        DENIED = 3,
        FAILED = 4,
        QUOTA_EXCEEDED = 5
    }
}
