/*
 * Keeps a local temporary copy of a remote file while it is fetched, either whole for a preview or
 * in 20 KB chunks, and reports progress in bytes. The constructor picks the temp path and deletes
 * any leftover file there. GetDownloadRequest then builds the next request packet until the
 * retrieved count reaches the remote size. Each reply goes to AppendFull or AppendPartial, which
 * write it, advance the count and raise ProgressChanged.
 */
using System;
using System.IO;

using Brinora.Telvonex.Core;
using Brinora.Telvonex.Smartui;

namespace Brinora.Telvonex.Component.Files
{
  public class RemoteFileCache : BaseProgressProvider
  {
    const int PARTIAL_DATA_SIZE = 20 * 1024; // 20K
    private Component fComponent;

    private RemoteFile fFile;
    private FileInfo fLocalCache;
    private DownloadType fDownType;

    private int fRetrievedSize;
    private int fFullSize;

    public bool IsFinished {
      // Compared with fFullSize, which AppendFull resets to the length it received, so one full
      // write always finishes the cache.
      get { return fRetrievedSize >= fFullSize; }
    }
    
    public FileInfo LocalCache {
      // written since it was looked at: Mono keeps the state it had then (MoveTo would not find it)
      get { fLocalCache.Refresh(); return fLocalCache; }
    }
    
    public RemoteFile RemoteFile {
      get { return fFile; }
    }

    public DownloadType DownType { get {return fDownType;}}

    public RemoteFileCache( Component component, RemoteFile file, DownloadType type ) {
      fComponent = component;
      fDownType = type;
      fFile = file;
      
      fRetrievedSize = 0;
      fFullSize = fFile.Size;
      
      // Preview names get an extension from the file type, e.g. an IMG named "photo" becomes
      // "photo.jpg", while DOC and TXT get ".txt".
      if( fDownType == DownloadType.PREVIEW_FULL ) {
        // we are preview the file. Some program checks the
        // extension of the file name to determine its
        // content. We need to modify the name here to
        // contain the content type info.
        if( file.Type == FileType.IMG ) {
          fLocalCache = GetTempFile( file.Name + ".jpg" );
        }else if( file.Type == FileType.DOC || file.Type == FileType.TXT ) {
          fLocalCache = GetTempFile( file.Name + ".txt" );
        }else {
          fLocalCache = GetTempFile( file.Name );
        }
      }else {
        // we are downloading the file
        fLocalCache = GetTempFile( file.Name );
      }

      // Removes a copy left by an earlier download so partial appends start from an empty file.
      if( fLocalCache.Exists )
        fLocalCache.Delete();
    }
    
    #region cache reading / writing
    
    internal void AppendFull( byte[] fullData ) {
      FileStream fs = null;
      try {
        fs = fLocalCache.Open( FileMode.OpenOrCreate, FileAccess.Write );
        fs.Write( fullData, 0, fullData.Length );

        fRetrievedSize += fullData.Length;
        fFullSize = fullData.Length;
      
        OnProgressChanged();
      }catch( Exception e ) {
        throw e;
      }finally {
        if( fs != null ) fs.Close();
      }
    }
    
    internal void AppendPartial( byte[] partialData ) {
      FileStream fs = null;
      try {
        // Chunks go to the end of the file, so they must arrive in the order they were requested.
        fs = fLocalCache.Open( FileMode.Append, FileAccess.Write );
        fs.Write( partialData, 0, partialData.Length );

        fRetrievedSize += partialData.Length;
      
        OnProgressChanged();
      }catch( Exception e ) {
        throw e;
      }finally {
        if( fs != null ) fs.Close();
      }
    }
    
    #endregion

    #region helpers
    
    internal FilesPacket GetDownloadRequest()
    {
      if( fRetrievedSize < fFile.Size ){
        switch( fDownType ) {
          case DownloadType.PREVIEW_FULL:
            return new FilesPacket( "get -c" , fFile );
          case DownloadType.ORIGINAL_PARTIAL:
            // Asks for the next chunk at the offset already stored, e.g. size 50000 with 40960
            // stored gives offset 40960 and length 20480. Other types, or a complete file, yield
            // null.
            return new FilesPacket( "getPartial" ,
              fFile,
              fRetrievedSize,
              PARTIAL_DATA_SIZE );
        }
      }
      
     return null;
    }
    
    private static FileInfo GetTempFile( string fileName ) {
      // GetFileName drops any directory part, so the cache lands directly in the temp folder.
      return new FileInfo( Path.Combine( MoApp.INST.TempFolder.FullName, Path.GetFileName( fileName ) ) );
    }
    
    #endregion
    #region implementation of IProgressProvider
    
    public override int TotalSteps { get{ return fFile.Size; } }
    public override int CurStep { get{ return fRetrievedSize; } }
    
    #endregion
	}
}
