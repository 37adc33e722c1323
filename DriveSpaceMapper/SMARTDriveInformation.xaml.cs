/*
 * Reads the SMART attribute table of the disk behind one volume and lists each attribute as a line
 * in lvSMARTItems. The constructor stores the chosen drive and reads at once, and Refresh repeats
 * the read. GetAllInformation opens the volume with CreateFile, copies a SENDCMDINPARAMS block
 * into unmanaged memory and sends it with DeviceIoControl using DiskSmartRcvDriveData. It then
 * copies the reply back into SENDCMDOUTPARAMS and decodes its 12-byte entries. A failed open or
 * request shows as one line holding the Win32 error code and its message.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace PelsaNo.DriveSpaceMapper
{
    /// <summary>
    /// Interaction logic for SMARTDriveInformation.xaml
    /// </summary>
    public partial class SMARTDriveInformation : Window
    {
        /// <summary>
        /// The drive whose volume is opened. It is set once in the constructor, and every
        /// GetAllInformation call reads its DriveLetter.
        /// </summary>
        CataloggerDriveInfo drive;

        /// <summary>
        /// Constructor
        /// </summary>
        internal SMARTDriveInformation(CataloggerDriveInfo drive)
        {
            // Must run first so that lvSMARTItems exists before GetAllInformation clears and fills
            // it.
            InitializeComponent();
            // Assigned before the read below, which dereferences it to build the device path.
            this.drive = drive;
            GetAllInformation();
        }

        /// <summary>
        /// Repeats the whole open, request and decode cycle. The list is cleared first, so it shows
        /// only the latest values or error.
        /// </summary>
        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            GetAllInformation();
        }

        /// <summary>
        /// Device-type numbers that form bits 16 and up of an I/O control code. Several reappear as
        /// bases in EIOControlCode: Disk 7, MassStorage 0x2d, Changer 0x30, FileSystem 9 and Video
        /// 0x23. The values are consecutive numbers rather than single bits, so OR-ing two, e.g.
        /// Beep | CDRom, gives 3, which is CDRomFileSytem.
        /// </summary>
        [ FlagsAttribute]
        public enum EFileDevice : uint
        {
	        Beep                        = 0x00000001,
	        CDRom                       = 0x00000002,
	        CDRomFileSytem              = 0x00000003,
	        Controller                  = 0x00000004,
	        Datalink                    = 0x00000005,
	        Dfs                         = 0x00000006,
	        Disk                        = 0x00000007,
	        DiskFileSystem              = 0x00000008,
	        /// <summary>
	        /// Shifted left by 16, this gives 0x00090000, the literal used by every Fsctl code
	        /// below.
	        /// </summary>
	        FileSystem                  = 0x00000009,
	        InPortPort                  = 0x0000000a,
	        Keyboard                    = 0x0000000b,
	        Mailslot                    = 0x0000000c,
	        MidiIn                      = 0x0000000d,
	        MidiOut                     = 0x0000000e,
	        Mouse                       = 0x0000000f,
	        MultiUncProvider            = 0x00000010,
	        NamedPipe                   = 0x00000011,
	        Network                     = 0x00000012,
	        NetworkBrowser              = 0x00000013,
	        NetworkFileSystem           = 0x00000014,
	        Null                        = 0x00000015,
	        ParellelPort                = 0x00000016,
	        PhysicalNetcard             = 0x00000017,
	        Printer                     = 0x00000018,
	        Scanner                     = 0x00000019,
	        SerialMousePort             = 0x0000001a,
	        SerialPort                  = 0x0000001b,
	        Screen                      = 0x0000001c,
	        Sound                       = 0x0000001d,
	        Streams                     = 0x0000001e,
	        Tape                        = 0x0000001f,
	        TapeFileSystem              = 0x00000020,
	        Transport                   = 0x00000021,
	        Unknown                     = 0x00000022,
	        Video                       = 0x00000023,
	        VirtualDisk                 = 0x00000024,
	        WaveIn                      = 0x00000025,
	        WaveOut                     = 0x00000026,
	        Port8042                    = 0x00000027,
	        NetworkRedirector           = 0x00000028,
	        Battery                     = 0x00000029,
	        BusExtender                 = 0x0000002a,
	        Modem                       = 0x0000002b,
            Vdm                         = 0x0000002c,
            MassStorage                 = 0x0000002d,
            Smb                         = 0x0000002e,
            Ks                          = 0x0000002f,
            Changer                     = 0x00000030,
            Smartcard                   = 0x00000031,
            Acpi                        = 0x00000032,
            Dvd                         = 0x00000033,
            FullscreenVideo             = 0x00000034,
            DfsFileSystem               = 0x00000035,
            DfsVolume                   = 0x00000036,
            Serenum                     = 0x00000037,
            Termsrv                     = 0x00000038,
            Ksec                        = 0x00000039,
        }
        /// <summary>
        /// Win32 I/O control codes built from four fields: the device type shifted left 16, a
        /// two-bit field at bit 14, the function number shifted left 2, and a two-bit field at bit
        /// 0. Most members put EMethod at bit 14 and EAccess at bit 0. Buffered and Any are both 0,
        /// so those members reduce to (base &lt;&lt; 16) | (function &lt;&lt; 2). Several names
        /// share one value, and for those Enum.ToString returns only one of the names.
        /// </summary>
        [ FlagsAttribute]
        public enum EIOControlCode : uint
        {
            // StorageIoctlType
            StorageBase                 = 0x0000002d,

            /// <summary>
            /// Worked value: 0x2D0000 | (0x200 &lt;&lt; 2) = 0x2D0000 | 0x800 = 0x2D0800.
            /// </summary>
            StorageCheckVerify          = ((StorageBase  << 16) | (( (uint) EMethod.Buffered << 14) | ((0x0200) << 2) | (uint) EAccess.Any)),
            /// <summary>
            /// Same expression as StorageCheckVerify, so both names stand for 0x2D0800. The same
            /// holds for StorageLoadMedia2 and the two StorageObsolete members, which equal
            /// StorageLoadMedia, StorageResetBus and StorageResetDevice.
            /// </summary>
            StorageCheckVerify2         = ((StorageBase  << 16) | (( (uint) EMethod.Buffered << 14) | ((0x0200) << 2) | (uint) EAccess.Any)),
            StorageMediaRemoval         = ((StorageBase  << 16) | (( (uint) EMethod.Buffered << 14) | ((0x0201) << 2) | (uint) EAccess.Any)),
            StorageEjectMedia           = ((StorageBase  << 16) | (( (uint) EMethod.Buffered << 14) | ((0x0202) << 2) | (uint) EAccess.Any)),
            StorageLoadMedia            = ((StorageBase  << 16) | (( (uint) EMethod.Buffered << 14) | ((0x0203) << 2) | (uint) EAccess.Any)),
            StorageLoadMedia2           = ((StorageBase  << 16) | (( (uint) EMethod.Buffered << 14) | ((0x0203) << 2) | (uint) EAccess.Any)),
            StorageReserve              = ((StorageBase  << 16) | (( (uint) EMethod.Buffered << 14) | ((0x0204) << 2) | (uint) EAccess.Any)),
            StorageRelease              = ((StorageBase  << 16) | (( (uint) EMethod.Buffered << 14) | ((0x0205) << 2) | (uint) EAccess.Any)),
            StorageFindNewDevices       = ((StorageBase  << 16) | (( (uint) EMethod.Buffered << 14) | ((0x0206) << 2) | (uint) EAccess.Any)),

            /// <summary>
            /// Function 0x250 shifted by 2 is 0x940, giving 0x2D0940.
            /// </summary>
            StorageEjectionControl      = ((StorageBase  << 16) | (( (uint) EMethod.Buffered << 14) | ((0x0250) << 2) | (uint) EAccess.Any)),

            StorageMcnControl           = ((StorageBase  << 16) | (( (uint) EMethod.Buffered << 14) | ((0x0251) << 2) | (uint) EAccess.Any)),

            StorageGetMediaTypes        = ((StorageBase  << 16) | (( (uint) EMethod.Buffered << 14) | ((0x300) << 2) | (uint) EAccess.Any)),//0x2D0C00,
            StorageGetMediaTypesEx      = ((StorageBase  << 16) | (( (uint) EMethod.Buffered << 14) | ((0x0301) << 2) | (uint) EAccess.Any)),

            StorageResetBus             = ((StorageBase  << 16) | (( (uint) EMethod.Buffered << 14) | ((0x400) << 2) | (uint) EAccess.Any)),
            StorageResetDevice          = ((StorageBase  << 16) | (( (uint) EMethod.Buffered << 14) | ((0x401) << 2) | (uint) EAccess.Any)),
            /// <summary>
            /// 0x420 &lt;&lt; 2 = 0x1080, so this code is 0x2D1080.
            /// </summary>
            StorageGetDeviceNumber      = ((StorageBase  << 16) | (( (uint) EMethod.Buffered << 14) | ((0x420) << 2) | (uint) EAccess.Any)),

            /// <summary>
            /// 0x440 &lt;&lt; 2 = 0x1100, giving 0x2D1100.
            /// </summary>
            StoragePredictFailure       = ((StorageBase  << 16) | (( (uint) EMethod.Buffered << 14) | ((0x440) << 2) | (uint) EAccess.Any)),

            StorageObsoleteResetBus     = ((StorageBase  << 16) | (( (uint) EMethod.Buffered << 14) | ((0x400) << 2) | (uint) EAccess.Any)),
            StorageObsoleteResetDevice = ((StorageBase  << 16) | (( (uint) EMethod.Buffered << 14) | ((0x401) << 2) | (uint) EAccess.Any)),

            // DiskIoctlType
            DiskBase                    = 0x00000007,

            DiskGetDriveGeometry        = ((DiskBase << 16) | (( (uint) EMethod.Buffered << 14) | ((0x0000) << 2) | (uint) EAccess.Any)), //0x70000
            /// <summary>
            /// Function 1 shifted by 2 adds 4, giving 0x70004; each following function number adds
            /// another 4.
            /// </summary>
            DiskGetPartitionInfo        = ((DiskBase << 16) | (( (uint) EMethod.Buffered << 14) | ((0x0001) << 2) | (uint) EAccess.Any)),
            DiskSetPartitionInfo        = ((DiskBase << 16) | (( (uint) EMethod.Buffered << 14) | ((0x0002) << 2) | (uint) EAccess.Any)),
            DiskGetDriveLayout          = ((DiskBase << 16) | (( (uint) EMethod.Buffered << 14) | ((0x0003) << 2) | (uint) EAccess.Any)),
            DiskSetDriveLayout          = ((DiskBase << 16) | (( (uint) EMethod.Buffered << 14) | ((0x0004) << 2) | (uint) EAccess.Any)),
            DiskVerify                  = ((DiskBase << 16) | (( (uint) EMethod.Buffered << 14) | ((0x0005) << 2) | (uint) EAccess.Any)),
            DiskFormatTracks            = ((DiskBase << 16) | (( (uint) EMethod.Buffered << 14) | ((0x0006) << 2) | (uint) EAccess.Any)),
            DiskReassignBlocks          = ((DiskBase << 16) | (( (uint) EMethod.Buffered << 14) | ((0x0007) << 2) | (uint) EAccess.Any)),
            DiskPerformance             = ((DiskBase << 16) | (( (uint) EMethod.Buffered << 14) | ((0x0008) << 2) | (uint) EAccess.Any)),
            DiskIsWritable              = ((DiskBase << 16) | (( (uint) EMethod.Buffered << 14) | ((0x0009) << 2) | (uint) EAccess.Any)),
            DiskLogging                 = ((DiskBase << 16) | (( (uint) EMethod.Buffered << 14) | ((0x000a) << 2) | (uint) EAccess.Any)),
            DiskFormatTracksEx          = ((DiskBase << 16) | (( (uint) EMethod.Buffered << 14) | ((0x000b) << 2) | (uint) EAccess.Any)),
            DiskHistogramStructure      = ((DiskBase << 16) | (( (uint) EMethod.Buffered << 14) | ((0x000c) << 2) | (uint) EAccess.Any)),
            DiskHistogramData           = ((DiskBase << 16) | (( (uint) EMethod.Buffered << 14) | ((0x000d) << 2) | (uint) EAccess.Any)),
            DiskHistogramReset          = ((DiskBase << 16) | (( (uint) EMethod.Buffered << 14) | ((0x000e) << 2) | (uint) EAccess.Any)),
            DiskRequestStructure        = ((DiskBase << 16) | (( (uint) EMethod.Buffered << 14) | ((0x000f) << 2) | (uint) EAccess.Any)),
            DiskRequestData             = ((DiskBase << 16) | (( (uint) EMethod.Buffered << 14) | ((0x0010) << 2) | (uint) EAccess.Any)),
            DiskControllerNumber        = ((DiskBase << 16) | (( (uint) EMethod.Buffered << 14) | ((0x0011) << 2) | (uint) EAccess.Any)),

            /// <summary>
            /// Function 0x20 gives 0x70000 | 0x80 = 0x70080, and SendDriveCommand next to it gives
            /// 0x70084.
            /// </summary>
            DiskSmartGetVersion     = ((DiskBase << 16) | (( (uint) EMethod.Buffered << 14) | ((0x0020) << 2) | (uint) EAccess.Any)),
            DiskSmartSendDriveCommand   = ((DiskBase << 16) | (( (uint) EMethod.Buffered << 14) | ((0x0021) << 2) | (uint) EAccess.Any)),
            /// <summary>
            /// Unlike its neighbours, this member puts EAccess.Read | EAccess.Write (3) at bit 14
            /// and EMethod.Buffered at bit 0: 0x70000 | 0xC000 | (0x22 &lt;&lt; 2 = 0x88) | 0 =
            /// 0x7C088. GetAllInformation sends this code and opens the volume with both
            /// GenericRead and GenericWrite, matching these two access bits.
            /// </summary>
            DiskSmartRcvDriveData   = ((DiskBase << 16) | (( (uint) (EAccess.Read | EAccess.Write) << 14) | ((0x0022) << 2) | (uint) EMethod.Buffered)),

            /// <summary>
            /// 0x32 &lt;&lt; 2 = 0xC8, so this code is 0x700C8.
            /// </summary>
            DiskUpdateDriveSize         = ((DiskBase << 16) | (( (uint) EMethod.Buffered << 14) | ((0x0032) << 2) | (uint) EAccess.Any)),
            DiskGrowPartition           = ((DiskBase << 16) | (( (uint) EMethod.Buffered << 14) | ((0x0034) << 2) | (uint) EAccess.Any)),
            DiskGetCacheInformation     = ((DiskBase << 16) | (( (uint) EMethod.Buffered << 14) | ((0x0035) << 2) | (uint) EAccess.Any)),
            DiskSetCacheInformation     = ((DiskBase << 16) | (( (uint) EMethod.Buffered << 14) | ((0x0036) << 2) | (uint) EAccess.Any)),

            DiskDeleteDriveLayout       = ((DiskBase << 16) | (( (uint) EMethod.Buffered << 14) | ((0x0040) << 2) | (uint) EAccess.Any)),
            /// <summary>
            /// 0xF3 &lt;&lt; 2 = 0x3CC, giving 0x703CC; DiskSenseDevice likewise gives 0x703E0.
            /// </summary>
            DiskFormatDrive             = ((DiskBase << 16) | (( (uint) EMethod.Buffered << 14) | ((0x00f3) << 2) | (uint) EAccess.Any)),
            DiskSenseDevice             = ((DiskBase << 16) | (( (uint) EMethod.Buffered << 14) | ((0x00f8) << 2) | (uint) EAccess.Any)),
            
            /// <summary>
            /// Functions 0x200 and up reuse the function numbers of the storage block with the disk
            /// base, e.g. 0x70800 here against 0x2D0800 for StorageCheckVerify.
            /// </summary>
            DiskCheckVerify             = ((DiskBase << 16) | (( (uint) EMethod.Buffered << 14) | ((0x0200) << 2) | (uint) EAccess.Any)),
            DiskMediaRemoval            = ((DiskBase << 16) | (( (uint) EMethod.Buffered << 14) | ((0x0201) << 2) | (uint) EAccess.Any)),
            DiskEjectMedia              = ((DiskBase << 16) | (( (uint) EMethod.Buffered << 14) | ((0x0202) << 2) | (uint) EAccess.Any)),
            DiskLoadMedia               = ((DiskBase << 16) | (( (uint) EMethod.Buffered << 14) | ((0x0203) << 2) | (uint) EAccess.Any)),
            DiskReserve                 = ((DiskBase << 16) | (( (uint) EMethod.Buffered << 14) | ((0x0204) << 2) | (uint) EAccess.Any)),
            DiskRelease                 = ((DiskBase << 16) | (( (uint) EMethod.Buffered << 14) | ((0x0205) << 2) | (uint) EAccess.Any)),
            DiskFindNewDevices          = ((DiskBase << 16) | (( (uint) EMethod.Buffered << 14) | ((0x0206) << 2) | (uint) EAccess.Any)),
            DiskGetMediaTypes           = ((DiskBase << 16) | (( (uint) EMethod.Buffered << 14) | ((0x0300) << 2) | (uint) EAccess.Any)),

            // ChangerIoctlType
            ChangerBase                 = 0x00000030,
                                          
            ChangerGetParameters        = ((ChangerBase << 16) | (((uint) EMethod.Buffered << 14) | ((0x000) << 2) | (uint) EAccess.Any)),
            ChangerGetStatus            = ((ChangerBase << 16) | (((uint) EMethod.Buffered << 14) | ((0x0001) << 2) | (uint) EAccess.Any)),
            ChangerGetProductData       = ((ChangerBase << 16) | (((uint) EMethod.Buffered << 14) | ((0x0002) << 2) | (uint) EAccess.Any)),
            ChangerSetAccess            = ((ChangerBase << 16) | (((uint) EMethod.Buffered << 14) | ((0x0004) << 2) | (uint) EAccess.Any)),
            ChangerGetElementStatus     = ((ChangerBase << 16) | (((uint) EMethod.Buffered << 14) | ((0x0005) << 2) | (uint) EAccess.Any)),
            /// <summary>
            /// Grouped differently from its neighbours, but | is associative, so the value is still
            /// 0x300000 | 0x18 = 0x300018.
            /// </summary>
            ChangerInitializeElementStatus =((ChangerBase << 16) | ((uint) EMethod.Buffered << 14) | ((0x0006) << 2) | (uint) EAccess.Any),
            ChangerSetPosition          = ((ChangerBase << 16) | (((uint) EMethod.Buffered << 14) | ((0x0007) << 2) | (uint) EAccess.Any)),
            ChangerExchangeMedium       = ((ChangerBase << 16) | (((uint) EMethod.Buffered << 14) | ((0x0008) << 2) | (uint) EAccess.Any)),
            ChangerMoveMedium           = ((ChangerBase << 16) | (((uint) EMethod.Buffered << 14) | ((0x0009) << 2) | (uint) EAccess.Any)),
            ChangerReinitializeTarget   = ((ChangerBase << 16) | (((uint) EMethod.Buffered << 14) | ((0x000A) << 2) | (uint) EAccess.Any)),
            ChangerQueryVolumeTags      = ((ChangerBase << 16) | (((uint) EMethod.Buffered << 14) | ((0x000B) << 2) | (uint) EAccess.Any)),

            // FsctlIoctlType
            FsctlRequestOplockLevel1    =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x0000) << 2) | ((uint) EAccess.Any))),
            /// <summary>
            /// Every Fsctl member uses the literal 0x00090000 for the file-system device type. This
            /// one is 0x90000 | (1 &lt;&lt; 2) = 0x90004.
            /// </summary>
            FsctlRequestOplockLevel2    =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x0001) << 2) | ((uint) EAccess.Any))),
            FsctlRequestBatchOplock     =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x0002) << 2) | ((uint) EAccess.Any))),
            FsctlOplockBreakAcknowledge =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x0003) << 2) | ((uint) EAccess.Any))),
            FsctlOpBatchAckClosePending =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x0004) << 2) | ((uint) EAccess.Any))),
            FsctlOplockBreakNotify      =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x0005) << 2) | ((uint) EAccess.Any))),
            FsctlLockVolume             =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x0006) << 2) | ((uint) EAccess.Any))),
            FsctlUnlockVolume           =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x0007) << 2) | ((uint) EAccess.Any))),
            FsctlDismountVolume         =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x0008) << 2) | ((uint) EAccess.Any))),
            FsctlIsVolumeMounted        =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x000a) << 2) | ((uint) EAccess.Any))),
            FsctlIsPathnameValid        =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x000b) << 2) | ((uint) EAccess.Any))),
            FsctlMarkVolumeDirty      =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x000c) << 2) | ((uint) EAccess.Any))),
            /// <summary>
            /// Members like this one place EAccess.Read | EAccess.Write (3) in the two low bits:
            /// 0x90000 | (0x0E &lt;&lt; 2 = 0x38) | 3 = 0x9003B.
            /// </summary>
            FsctlQueryRetrievalPointers =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x000e) << 2) | ((uint) EAccess.Read | (uint) EAccess.Write))),
            FsctlGetCompression         = ((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x000f) << 2) | ((uint) EAccess.Any))),
            FsctlSetCompression         =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x0010) << 2) | ((uint) EAccess.Any))),
            FsctlMarkAsSystemHive       =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x0013) << 2) | ((uint) EAccess.Read | (uint) EAccess.Write))),
            FsctlOplockBreakAckNo2      =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x0014) << 2) | ((uint) EAccess.Any))),
            FsctlInvalidateVolumes      =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x0015) << 2) | ((uint) EAccess.Any))),
            FsctlQueryFatBpb            =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x0016) << 2) | ((uint) EAccess.Any))),
            FsctlRequestFilterOplock    =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x0017) << 2) | ((uint) EAccess.Any))),
            FsctlFileSystemGetStatistics =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x0018) << 2) | ((uint) EAccess.Any))),
            /// <summary>
            /// 0x19 &lt;&lt; 2 = 0x64, so this code is 0x90064.
            /// </summary>
            FsctlGetNtfsVolumeData      =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x0019) << 2) | ((uint) EAccess.Any))),
            FsctlGetNtfsFileRecord      =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x001a) << 2) | ((uint) EAccess.Any))),
            /// <summary>
            /// 0x1B &lt;&lt; 2 = 0x6C, plus 3 in the low bits, gives 0x9006F.
            /// </summary>
            FsctlGetVolumeBitmap        =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x001b) << 2) | ((uint) EAccess.Read | (uint) EAccess.Write))),
            FsctlGetRetrievalPointers   =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x001c) << 2) | ((uint) EAccess.Read | (uint) EAccess.Write))),
            FsctlMoveFile               =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x001d) << 2) | ((uint) EAccess.Any))),
            FsctlIsVolumeDirty          =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x001e) << 2) | (uint) EAccess.Any)),
            FsctlGetHfsInformation      =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x001f) << 2) | (uint) EAccess.Any)),
            FsctlAllowExtendedDasdIo    =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x0020) << 2) | ((uint) EAccess.Read | (uint) EAccess.Write))),
            FsctlReadPropertyData       =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x0021) << 2) | ((uint) EAccess.Read | (uint) EAccess.Write))),
            FsctlWritePropertyData      =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x0022) << 2) | ((uint) EAccess.Read | (uint) EAccess.Write))),
            FsctlFindFilesBySid         =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x0023) << 2) | ((uint) EAccess.Read | (uint) EAccess.Write))),
            FsctlDumpPropertyData       =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x0025) << 2) | ((uint) EAccess.Read | (uint) EAccess.Write))),
            FsctlSetObjectId            =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x0026) << 2) | ((uint) EAccess.Any))),
            FsctlGetObjectId            =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x0027) << 2) | ((uint) EAccess.Any))),
            FsctlDeleteObjectId         =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x0028) << 2) | ((uint) EAccess.Any))),
            FsctlSetReparsePoint        =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x0029) << 2) | ((uint) EAccess.Any))),
            FsctlGetReparsePoint        =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x002a) << 2) | ((uint) EAccess.Any))),
            FsctlDeleteReparsePoint     =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x002b) << 2) | ((uint) EAccess.Any))),
            FsctlEnumUsnData            =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x002c) << 2) | ((uint) EAccess.Read | (uint) EAccess.Write))),
            FsctlSecurityIdCheck        =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x002d) << 2) | ((uint) EAccess.Read | (uint) EAccess.Write))),
            /// <summary>
            /// 0x2E &lt;&lt; 2 = 0xB8, and the low bits 3 give 0x900BB.
            /// </summary>
            FsctlReadUsnJournal         =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x002e) << 2) | ((uint) EAccess.Read | (uint) EAccess.Write))),
            FsctlSetObjectIdExtended    =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x002f) << 2) | ((uint) EAccess.Any))),
            FsctlCreateOrGetObjectId    =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x0030) << 2) | ((uint) EAccess.Any))),
            FsctlSetSparse              =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x0031) << 2) | ((uint) EAccess.Any))),
            FsctlSetZeroData            =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x0032) << 2) | ((uint) EAccess.Any))),
            FsctlQueryAllocatedRanges   =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x0033) << 2) | ((uint) EAccess.Read | (uint) EAccess.Write))),
            FsctlEnableUpgrade          =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x0034) << 2) | ((uint) EAccess.Any))),
            FsctlSetEncryption          =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x0035) << 2) | ((uint) EAccess.Read | (uint) EAccess.Write))),
            FsctlEncryptionFsctlIo      =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x0036) << 2) | ((uint) EAccess.Read | (uint) EAccess.Write))),
            FsctlWriteRawEncrypted      =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x0037) << 2) | ((uint) EAccess.Read | (uint) EAccess.Write))),
            FsctlReadRawEncrypted       =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x0038) << 2) | ((uint) EAccess.Read | (uint) EAccess.Write))),
            FsctlCreateUsnJournal       =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x0039) << 2) | ((uint) EAccess.Read | (uint) EAccess.Write))),
            FsctlReadFileUsnData        =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x003a) << 2) | ((uint) EAccess.Read | (uint) EAccess.Write))),
            FsctlWriteUsnCloseRecord    =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x003b) << 2) | ((uint) EAccess.Read | (uint) EAccess.Write))),
            FsctlExtendVolume           =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x003c) << 2) | ((uint) EAccess.Any))),
            /// <summary>
            /// 0x3D &lt;&lt; 2 = 0xF4, and with access Any the code is 0x900F4.
            /// </summary>
            FsctlQueryUsnJournal        =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x003d) << 2) | ((uint) EAccess.Any))),
            FsctlDeleteUsnJournal       =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x003e) << 2) | ((uint) EAccess.Any))),
            FsctlMarkHandle             =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x003f) << 2) | ((uint) EAccess.Any))),
            FsctlSisCopyFile            =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x0040) << 2) | ((uint) EAccess.Any))),
            FsctlSisLinkFiles           =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x0041) << 2) | ((uint) EAccess.Any))),
            FsctlHsmMsg                 =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x0042) << 2) | ((uint) EAccess.Any))),
            FsctlNssControl             =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x0043) << 2) | ((uint) EAccess.Any))),
            FsctlHsmData                =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x0044) << 2) | ((uint) EAccess.Read | (uint) EAccess.Write))),
            FsctlRecallFile             =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x0045) << 2) | ((uint) EAccess.Read | (uint) EAccess.Write))),
            FsctlNssRcontrol            =((0x00090000) | (((uint) EMethod.Buffered << 14) | ((0x0046) << 2) | ((uint) EAccess.Any))),

            /// <summary>
            /// These three use + instead of |. The fields occupy separate bits, so the sum equals
            /// the OR. The base 0x23 is EFileDevice.Video, giving 0x230494 here in hex.
            /// </summary>
            VideoQuerySupportedBrightness = ((uint)0x00000023 << 16) + (((uint) EMethod.Buffered << 14) + (0x0125 << 2) + (uint) EAccess.Any),//2294932
            VideoQueryDisplayBrightness = ((uint)0x00000023 << 16) + (((uint) EMethod.Buffered << 14) + (0x0126 << 2) + (uint) EAccess.Any),// 2294936
            VideoSetDisplayBrightness = ((uint)0x00000023 << 16) + (((uint) EMethod.Buffered << 14) + (0x0127 << 2) + (uint) EAccess.Any),// 2294940

        }
        /// <summary>
        /// Buffer transfer methods numbered 0 to 3, which fit the two-bit fields of a control code.
        /// Combined as flags, InDirect | OutDirect equals Neither.
        /// </summary>
        [ FlagsAttribute]
        public enum EMethod : uint
        {
	        Buffered = 0,
	        InDirect = 1,
	        OutDirect = 2,
	        Neither = 3
        }
        /// <summary>
        /// Private, yet usable in the public EIOControlCode initializers because those are
        /// constants evaluated at compile time. Special is another name for Any (0), and Read |
        /// Write is 3.
        /// </summary>
        [ FlagsAttribute]
        private enum EAccess : uint
        {
            Any = 0,
            Special = Any,
            Read = (1 << 0),
            Write = (1 << 1)
        }
        /// <summary>
        /// Generic access rights in the top four bits of the access mask that CreateFile receives
        /// as a 32-bit value. GetAllInformation combines GenericRead and GenericWrite into
        /// 0xC0000000.
        /// </summary>
        [ FlagsAttribute]
        public enum FileAccess : uint
        {
            //
            // Standard Section
            //
            GenericRead = 0x80000000,
            GenericWrite = 0x40000000,
            GenericExecute = 0x20000000,
            GenericAll = 0x10000000
        }
        /// <summary>
        /// Holds both file attributes in the low bits and open flags in the high bits, because
        /// CreateFile takes them in one parameter. GetAllInformation passes only Normal, so the
        /// handle is opened without Overlapped.
        /// </summary>
        [ FlagsAttribute]
        public enum FileAttributes : uint
        {
            Readonly = 0x00000001,
            Hidden = 0x00000002,
            System = 0x00000004,
            Directory = 0x00000010,
            Archive = 0x00000020,
            Device = 0x00000040,
            Normal = 0x00000080,
            Temporary = 0x00000100,
            SparseFile = 0x00000200,
            ReparsePoint = 0x00000400,
            Compressed = 0x00000800,
            Offline = 0x00001000,
            NotContentIndexed = 0x00002000,
            Encrypted = 0x00004000,
            Write_Through = 0x80000000,
            Overlapped = 0x40000000,
            NoBuffering = 0x20000000,
            RandomAccess = 0x10000000,
            SequentialScan = 0x08000000,
            DeleteOnClose = 0x04000000,
            BackupSemantics = 0x02000000,
            PosixSemantics = 0x01000000,
            OpenReparsePoint = 0x00200000,
            OpenNoRecall = 0x00100000,
            FirstPipeInstance = 0x00080000
        }
        /// <summary>
        /// Creation dispositions numbered 1 to 5. They are chosen one at a time, so the enum is not
        /// marked as flags. OpenExisting makes CreateFile fail when the path does not exist,
        /// instead of creating it.
        /// </summary>
        public enum FileMode : uint
        {
            New = 1,
            CreateAlways = 2,
            OpenExisting = 3,
            OpenAlways = 4,
            TruncateExisting = 5
        }
        /// <summary>
        /// Read | Write (3) lets other handles keep reading and writing the volume while this one
        /// is open.
        /// </summary>
        [ FlagsAttribute]
        public enum FileShare : uint
        {
            None = 0x00000000,
            Read = 0x00000001,
            Write = 0x00000002,
            Delete = 0x00000004
        }
        /// <summary>
        /// With Pack = 1, the marshalled block is 4 + 8 + 1 + 3 + 16 + 1 = 33 bytes with no
        /// padding. Each ByValArray field is allocated at exactly its SizeConst length before
        /// StructureToPtr. bBuffer holds a single placeholder byte, because the read command sends
        /// no data.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SENDCMDINPARAMS
        {
            public UInt32 cBufferSize; //size of the bBuffer 
            public IDEREGS irDriveRegs; //structure with drive register values.
            public byte bDriveNumber; //physical drive number to send command to (0,1,2,3).
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] bReserved; //Reserved for future expansion.
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public UInt32[] dwReserved; //For future use.
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] bBuffer; //Input buffer.
        }
        /// <summary>
        /// Packed layout of 1 + 1 + 2 + 8 = 12 bytes, carrying the error status of the request from
        /// the driver and the drive.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DRIVERSTATUS
        {
            public byte bDriverError; // error code from the driver, 0 if none
            public byte bIDEError; // contents of the IDE error register
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] bReserved;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public UInt32[] dwReserved;
        }
        /// <summary>
        /// Reply block of 4 + 12 + 512 = 528 bytes, the size passed as nOutBufferSize. bBuffer
        /// starts 16 bytes into the unmanaged buffer and receives the drive's 512-byte data block.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SENDCMDOUTPARAMS
        {
            public UInt32 cBufferSize; //size of the bBuffer
            public DRIVERSTATUS DriverStatus; //driver's error codes
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
            public byte[] bBuffer; //the data read from the drive
        }
        /// <summary>
        /// Has no StructLayout attribute, but C# structs are laid out sequentially by default, and
        /// eight single-byte fields need no padding, so it fills 8 bytes inside the packed parent.
        /// </summary>
        public struct IDEREGS
        {
            public byte bFeaturesReg; // Used for specifying SMART "commands".
            public byte bSectorCountReg; // IDE sector count register
            public byte bSectorNumberReg; // IDE sector number register 
            public byte bCylLowReg; // IDE low order cylinder value 
            public byte bCylHighReg; // IDE high order cylinder value 
            public byte bDriveHeadReg; // IDE drive/head register 
            public byte bCommandReg; // Actual IDE command.
            public byte bReserved; // reserved for future use.  Must be zero. 
        }
        /// <summary>
        /// The control code parameter is the uint-based enum, so it marshals as a 32-bit value.
        /// SetLastError makes the failure reason available to Marshal.GetLastWin32Error after a
        /// false result. The handle is not opened with Overlapped, so the call returns only when
        /// the request is done.
        /// </summary>
        [DllImport( "Kernel32.dll", SetLastError=true, CharSet=CharSet.Auto)]
        public static extern bool DeviceIoControl(
            IntPtr hDevice, 
            EIOControlCode dwIoControlCode, 
            IntPtr InBuffer,
            Int32 nInBufferSize,
            IntPtr OutBuffer,
            Int32 nOutBufferSize,
            ref int pBytesReturned,
            [In] ref NativeOverlapped lpOverlapped);

        /// <summary>
        /// Returns the raw handle as an IntPtr, or -1 on failure, with the reason kept for
        /// GetLastWin32Error. The four enum arguments marshal as U4, unsigned 32-bit values.
        /// </summary>
        [DllImport("Kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern IntPtr CreateFile(
            string fileName,
            [MarshalAs(UnmanagedType.U4)] FileAccess fileAccess,
            [MarshalAs(UnmanagedType.U4)] FileShare fileShare,
            IntPtr securityAttributes,
            [MarshalAs(UnmanagedType.U4)] FileMode creationDisposition,
            [MarshalAs(UnmanagedType.U4)] FileAttributes flags,
            IntPtr template);

        /// <summary>
        /// Releases the volume handle. GetAllInformation calls it once, at its end, after both
        /// unmanaged buffers are freed.
        /// </summary>
        [DllImport("Kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Rebuilds the list from scratch. If the volume cannot be opened, it reports the error and
        /// returns before allocating anything, so there is nothing to release. Otherwise both
        /// unmanaged buffers and the handle are released at the end, whether the request succeeded
        /// or not.
        /// </summary>
        private void GetAllInformation()
        {
            lvSMARTItems.Items.Clear();
            // For a root of C:\, DriveLetter is C and the path is \\.\C:, which opens the volume
            // device itself rather than a file on it.
            IntPtr handleToVolume = CreateFile(
                @"\\.\" + drive.DriveLetter + ":" ,
                FileAccess.GenericRead | FileAccess.GenericWrite,
                FileShare.Read | FileShare.Write,
                IntPtr.Zero,
                FileMode.OpenExisting,
                FileAttributes.Normal,
                IntPtr.Zero); 
            if (handleToVolume == new IntPtr(-1))
            {   //INVALID_HANDLE_VALUE: show why the drive could not be opened
                // Read straight after the failing call, before any other call can replace the
                // thread's last error. Win32Exception turns the code into the system's message
                // text.
                var openError = Marshal.GetLastWin32Error();
                lvSMARTItems.Items.Add("Error " + openError + ": " + new System.ComponentModel.Win32Exception(openError).Message);
                return;
            }

            //Set up data structures for the SMART READ DATA command.
            SENDCMDINPARAMS pic = new SENDCMDINPARAMS();
            // Size of the data block expected back: one 512-byte block, matching
            // SENDCMDOUTPARAMS.bBuffer.
            pic.cBufferSize = 512;
            // Register values of the ATA SMART READ DATA command. 0xD0 selects the READ DATA
            // subcommand, and 0x4F and 0xC2 are the fixed values SMART commands require in the
            // cylinder registers. 0xA0 addresses device 0, and 0xB0 is the SMART command itself.
            pic.irDriveRegs.bFeaturesReg = 0xD0;
            pic.irDriveRegs.bSectorCountReg = 1;
            pic.irDriveRegs.bSectorNumberReg = 1;
            pic.irDriveRegs.bCylLowReg = 0x4F;
            pic.irDriveRegs.bCylHighReg = 0xC2;
            pic.irDriveRegs.bDriveHeadReg = 0xA0;
            pic.irDriveRegs.bCommandReg = 0xB0;
            // Sized to their SizeConst lengths, since by-value arrays are marshalled at exactly
            // that length.
            pic.bReserved = new byte[3];
            pic.dwReserved = new uint[4];
            pic.bBuffer = new byte[1];

            SENDCMDOUTPARAMS po = new SENDCMDOUTPARAMS();
            int iBytesReturned = 0;

            // Unmanaged copies of both blocks, 33 and 528 bytes; both are freed after the request.
            IntPtr pIn = Marshal.AllocHGlobal(Marshal.SizeOf(pic));
            // false, because the freshly allocated memory holds no earlier structure whose
            // contents would need releasing.
            Marshal.StructureToPtr(pic, pIn, false);

            IntPtr pOut = Marshal.AllocHGlobal(Marshal.SizeOf(po));
            Marshal.StructureToPtr(po, pOut, false);

            NativeOverlapped ol = new NativeOverlapped();

            // Sends the 33-byte input and offers the 528-byte output buffer; iBytesReturned
            // receives the number of bytes the driver wrote.
            bool success = DeviceIoControl(
		        handleToVolume,
		        EIOControlCode.DiskSmartRcvDriveData,
		        pIn,
		        Marshal.SizeOf(pic),
		        pOut,
		        Marshal.SizeOf(po),
		        ref iBytesReturned,
		        ref ol);
            // A failed request adds one error line, and the code below still frees the buffers and
            // closes the handle.
            if (!success)
            {
                var error = Marshal.GetLastWin32Error();
                lvSMARTItems.Items.Add("Error " + error + ": " + new System.ComponentModel.Win32Exception(error).Message);
            }
            else
            {
                //the attribute table starts at offset 2: 30 entries of 12 bytes
                //(id, 2 flag bytes, current, worst, 6-byte raw value, reserved)
                po = (SENDCMDOUTPARAMS)Marshal.PtrToStructure(pOut, typeof(SENDCMDOUTPARAMS));
                // Walks the 30 entry offsets 2, 14, … 350. The highest index read is 360, inside
                // the 512-byte buffer.
                for (int offset = 2; offset < 2 + 30 * 12; offset += 12)
                {
                    // An id of 0 marks an unused slot, so only present attributes are listed.
                    if (po.bBuffer[offset] == 0)
                    {
                        continue;
                    }
                    // Bytes 5 to 10 of the entry form a 48-bit little-endian count, read from the
                    // high byte down. For entry bytes 5 and 6 of 0x10 and 0x02 with the rest zero,
                    // i = 6 gives 2 and then i = 5 gives (2 << 8) | 0x10 = 0x210 = 528. 48 bits
                    // always fit in a long.
                    long raw = 0;
                    for (int i = 10; i >= 5; i--)
                    {
                        raw = (raw << 8) | po.bBuffer[offset + i];
                    }
                    // Prints the id, the current value at +3 and the worst value at +4. The flag
                    // bytes at +1 and +2 and the reserved byte at +11 are not shown.
                    lvSMARTItems.Items.Add(string.Format("Attribute {0}: current {1}, worst {2}, raw {3}",
                        po.bBuffer[offset], po.bBuffer[offset + 3], po.bBuffer[offset + 4], raw));
                }
            }

            // Freed only after PtrToStructure has copied the reply out of pOut; the handle is
            // closed last.
            Marshal.FreeHGlobal(pIn);
            Marshal.FreeHGlobal(pOut);
            CloseHandle(handleToVolume);
        }

        /// <summary>
        /// Closes the window without any further device access.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
