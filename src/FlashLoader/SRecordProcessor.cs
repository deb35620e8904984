/*
 * Reads an S-record firmware file and writes it to one device on a Watbus connection, reporting
 * progress through events. DiscoverNetwork opens the connection, and Connection_DeviceJoinedBus
 * collects the supported devices. SelectDevice picks the target and sets the metadata start
 * address that record parsing uses. UpdateDevice then starts a thread running Task, which loads
 * the file into a singly linked list, checks the file's hardware ID against the target, and hands
 * the list to ProgramDevice to erase, write, verify and switch to boot. Every request passes
 * through SendFrame, which waits on a semaphore that the GenericResponse callback releases.
 */
using ModbusEditor.SRecord;
using ModbusEditor.Watbus.Frames;
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;

using Talvevan.EZZone.Watbus;
using Talvevan.EZZone.Watbus.Connection;

namespace ModbusEditor.FlashLoader
{
    /// <summary>
    /// One instance runs one update at a time: Response, the semaphore and TargetDevice are shared
    /// fields that each exchange overwrites.
    /// </summary>
    public class SRecordProcessor
    {     
      public delegate void DeviceJoinedBusEventHandler(object sender,WatbusEventArgs e);
      public delegate void StatusEventHandler(object sender,StatusEventArgs e);
      public delegate void LoadRecordEventHandler(object sender,RecordEventArgs e);
      public delegate void LoadCompleteEventHandler(object sender,LoadCompleteEventArgs e);
      public delegate void RecordSentEventHandler(object sender,RecordEventArgs e);
      public delegate void UpdateCompleteEventHandler(object sender,EventArgs e);
      public delegate void UpdateFailedEventHandler(object sender,UpdateFailedEventArgs e);

      public event DeviceJoinedBusEventHandler DeviceJoinedBus;
      public event StatusEventHandler Status;
      public event LoadRecordEventHandler LoadRecord;
      public event LoadCompleteEventHandler LoadComplete;
      public event RecordSentEventHandler RecordSent;
      public event UpdateCompleteEventHandler UpdateComplete;
      public event UpdateFailedEventHandler UpdateFailed;

      /// <summary>
      /// Hardware IDs the class accepts. A member without a value takes the previous one plus one,
      /// so CC is 120, RMUH 132, BRICK_INTERFACE 137, POWERGLIDE_JR 143 and POWERGLIDE_SLAVE 148.
      /// Casting any other ID gives an unnamed value, which the switches send to default.
      /// </summary>
      private enum eHardwareId
      {
        eHARDWARE_ID_RMAP = 118,
        eHARDWARE_ID_RDI = 119,
        eHARDWARE_ID_CC,
        eHARDWARE_ID_RMZ_407 = 123,
        eHARDWARE_ID_QSM_MASTER = 126,
        eHARDWARE_ID_RMF= 128,
        eHARDWARE_ID_RMGL = 131,
        eHARDWARE_ID_RMUH,
        eHARDWARE_ID_RMZ_427,
        eHARDWARE_ID_RMPL,
        eHARDWARE_ID_PEDESTAL_CONTROL = 136,
        eHARDWARE_ID_BRICK_INTERFACE,
        eHARDWARE_ID_POWERGLIDE_SR,
        eHARDWARE_ID_POWERGLIDE_ECT,
        eHARDWARE_ID_AC_4_ZONE_ESC_MASTER,
        eHARDWARE_ID_POWERGLIDE_DNT = 142,
        eHARDWARE_ID_POWERGLIDE_JR,
        eHARDWARE_ID_MVP_AIN4 = 146,
        eHARDWARE_ID_POWERGLIDE_MASTER,
        eHARDWARE_ID_POWERGLIDE_SLAVE,
      }

      /// <summary>
      /// Time SendFrame waits for a reply before it throws "No response".
      /// </summary>
      private const int cWAIT_FOR_RESPONSE_TIMEOUT_MS = 5000;
      /// <summary>
      /// Sends per data record; the tenth rejected reply ends the update.
      /// </summary>
      private const int cSEND_RECORD_TRIES = 10;

      private StreamReader Reader;
      private WatbusConnection Connection;
      private Thread UpdateThread;
      /// <summary>
      /// Created with a count of 0 and a maximum of 1. GenericResponse releases it and SendFrame
      /// waits on it, so one reply wakes one waiting send.
      /// </summary>
      private Semaphore SemSynchronousSend;
      /// <summary>
      /// Written by GenericResponse on the connection's callback and read by SendFrame after the
      /// semaphore wakes it.
      /// </summary>
      private WatbusAduFrame Response;
      /// <summary>
      /// Supported devices in the order they joined; SelectDevice(int) indexes into this list.
      /// </summary>
      private List<WatbusEventArgs> DeviceList;
      private WatbusEventArgs TargetDevice;
      /// <summary>
      /// Passed to ConstructSRecord for every line of the file, so it must be set by SelectDevice
      /// before loading.
      /// </summary>
      private uint StartOfMetaData;
      private SRecordDeviceInformation DeviceInformation;
      private string _FileName;
      private WatbusLocation _Location;

      public SRecordProcessor()
      {
        Reader = null;
        this.Connection = null;
        this.FileName = null;        
        this.UpdateThread = null;
        this.SemSynchronousSend = new Semaphore(0,1);
        Response = null;
        DeviceList = new List<WatbusEventArgs>();
        // Default used until SelectDevice sets the address for the chosen hardware.
        this.StartOfMetaData = 0x08003000;
        this.DeviceInformation = null;
      }

      public string FileName
      {
        get
        {
          return _FileName;
        }
        set
        {
          _FileName = value;
        }
      }

      public WatbusLocation Location
      {
        get
        {
          return _Location;
        }
        set
        {
          _Location = value;
        }
      }

      /// <summary>
      /// Prints the target's details, then starts Task on a new thread and returns at once. Results
      /// arrive only through UpdateComplete or UpdateFailed, which are raised on that thread. If
      /// SelectDevice was never called, TargetDevice is null and the first line throws
      /// NullReferenceException on the caller's thread.
      /// </summary>
      public void UpdateDevice()
      {
        CallbackWriteLine(String.Format("File: {0}",FileName));
        CallbackWriteLine(String.Format("Target Device: {0}",TargetDevice.name) + Environment.NewLine);
        CallbackWriteLine("Device Information:");
        CallbackWriteLine(String.Format("  Model Number: {0}",TargetDevice.partNumber));                
        // The prototype and build numbers are padded to two digits, so release 2, prototype 3,
        // build 7 prints as "2.03.07".
        CallbackWriteLine(String.Format("  Firmware Version: {0}.{1}.{2}",TargetDevice.releaseVersion,TargetDevice.prototypeVersion.ToString("00"),TargetDevice.buildNumber.ToString("00")));
        CallbackWriteLine(String.Format("  Serial Number: {0}",TargetDevice.serialNumber));
        CallbackWriteLine(String.Format("  Date Code: {0}",TargetDevice.dateCode));
        // Shows the ID in decimal and in two-digit hex, e.g. 131 prints as "131 (0x83)".
        CallbackWriteLine(String.Format("  Hardware ID: {0} (0x{1})",TargetDevice.hardwareId,TargetDevice.hardwareId.ToString("X2")));
        CallbackWriteLine(String.Format("  Software ID: {0}",TargetDevice.firmwareId) + Environment.NewLine);
        this.UpdateThread = new Thread(new ThreadStart(Task));
        this.UpdateThread.Name = "SRecordProcessor.Task";
        this.UpdateThread.Priority = ThreadPriority.Normal;
        this.UpdateThread.Start();
      }

      /// <summary>
      /// Does nothing if no update thread exists or it has ended. Otherwise it aborts the thread
      /// and blocks until it stops. The abort reaches Task's catch block, so UpdateFailed can be
      /// raised while this call is waiting.
      /// </summary>
      public void Terminate()
      {
        if((UpdateThread != null)&&(UpdateThread.IsAlive))
        {   
          UpdateThread.Abort();
          UpdateThread.Join();
        }
      }

      /// <summary>
      /// Runs on the update thread. Any exception from loading, the hardware check or programming
      /// is passed to UpdateFailed, and success raises UpdateComplete with null event arguments.
      /// </summary>
      private void Task()
      {
        try
        {
          // Clearing the shared counters and the last file's device information first makes the
          // totals in LoadComplete and the hardware-ID check cover only this file, not earlier runs.
          AbstractSRecord.ResetCount();
          this.DeviceInformation = null;
          AbstractSRecord Head = null,Tail = null;
          LoadRecords(ref Head,ref Tail);
          CallbackWriteLine("File Information:");
          this.CallbackWriteLine(String.Format("  Default Model Number: {0}",DeviceInformation.DefaultModelNumber));
          this.CallbackWriteLine(String.Format("  File Version: {0}.{1}.{2}.{3}",DeviceInformation.ReleaseVersion,DeviceInformation.PrototypeVersion.ToString("00"),DeviceInformation.BuildVersion.ToString("00"),DeviceInformation.BranchVersion.ToString("00")));
          this.CallbackWriteLine(String.Format("  Application Image Checksum: 0x{0}",DeviceInformation.ApplicationImageChecksum.ToString("X4")));
          this.CallbackWriteLine(String.Format("  Application End Address: 0x{0}",this.DeviceInformation.EndAddress.ToString("X8")));
          this.CallbackWriteLine(String.Format("  Hardware ID: {0} (0x{1})",this.DeviceInformation.HardwareId,this.DeviceInformation.HardwareId.ToString("X2")));
          this.CallbackWriteLine(String.Format("  Software ID: {0}",this.DeviceInformation.SoftwareId) + Environment.NewLine);
          // The check comes before ProgramDevice, so a mismatched file fails before any frame is
          // sent and the device is not erased.
          if(this.DeviceInformation.HardwareId != this.TargetDevice.hardwareId)
          {
            throw new Exception("The selected file is not for this device!");
          }
          // ProgramDevice advances Head through the list by reference, so Head is null after a
          // complete run.
          this.ProgramDevice(ref Head,ref Tail);
          if(UpdateComplete != null)
          {
            this.UpdateComplete(this,null);						
          }
        }
        catch(Exception x)
        {	
          if(UpdateFailed != null)
          {
            this.UpdateFailed(this,new UpdateFailedEventArgs(x));
          }
        }
        finally
        {          
        }
      }

      /// <summary>
      /// Parses each line into a record and appends it, keeping Head at the first record and Tail
      /// at the last. LoadRecord is raised once per record, and LoadComplete once at the end with
      /// the totals from AbstractSRecord's counters. A parse error closes the file and propagates
      /// to Task, which abandons the partial list.
      /// </summary>
      private void LoadRecords(ref AbstractSRecord Head,ref AbstractSRecord Tail)
      {
        // Opened before the try, so a bad or null FileName throws here without reaching the Close
        // calls.
        this.Reader = new StreamReader(this.FileName);
        try
        {
          String Line;
          AbstractSRecord SRecord;
          while((Line = this.Reader.ReadLine()) != null)
          {
            SRecord = AbstractSRecord.ConstructSRecord(Line, this.StartOfMetaData);
            // The first record starts the list; after that each record is linked after Tail.
            if(Head == null)
            {
              Head = SRecord;
              Tail = Head;
            }
            else
            {
              Tail.Next = SRecord;
              Tail = SRecord;
            }
            // If the file holds more than one device-information record, the last one wins. Task
            // reads DeviceInformation right after loading, so a file without one fails the update.
            if(SRecord is SRecordDeviceInformation)
            {
              DeviceInformation = (SRecordDeviceInformation)SRecord;
            }
            if(LoadRecord != null)
            {
              LoadRecord(this,new RecordEventArgs(SRecord));
            }
          }
          if(LoadComplete != null)
          {
            LoadComplete(this,new LoadCompleteEventArgs(AbstractSRecord.RecordCount,AbstractSRecord.DataCount));
          }
          this.Reader.Close();
        }
        catch(Exception x)
        {
          this.Reader.Close();
          throw(x);
        }
      }

      /// <summary>
      /// Builds a connection only while none is set, so a connection from SetConnection or an
      /// earlier call is reused without a new discovery. On a fresh connection, DeviceList is
      /// cleared and the join handler is subscribed before discovery starts.
      /// </summary>
      public void DiscoverNetwork()
      {
        if(Connection == null)
        {
          DeviceList.Clear();
          Connection = (WatbusConnection)WatbusFactory.GetWatbusConnection(this.Location);
          Connection.DeviceJoinedBus += new WatbusEventHandler(Connection_DeviceJoinedBus);
          // A USB interface is searched for USB and thermocouple device types and then for any
          // type. Every other interface runs only the any-type search with the same arguments.
          switch(this.Location.Interface)
          {
            case InterfaceType.eINTERFACE_TYPE_USB:
              this.Connection.DiscoverDevices(DeviceType.eDEVICE_TYPE_USB,1,8);
              this.Connection.DiscoverDevices(DeviceType.eDEVICE_TYPE_THERMOCOUPLE,1,4);          
              this.Connection.DiscoverDevices(DeviceType.eDEVICE_TYPE_ANY,1,17);
              break;
            default:
              this.Connection.DiscoverDevices(DeviceType.eDEVICE_TYPE_ANY,1,17);
              break;
          }
        }
        // Clearing Connection lets the next call build and subscribe a new one instead of reusing
        // the failed one.
        if(!Connection.IsOpen())
        {
          this.CallbackWriteLine("Failed to open connection.");
          Connection = null;
        }
      }

      /// <summary>
      /// The steps run in a fixed order, and each device stage must report its status before the
      /// next one starts: erase, then wait for ERASING_COMPLETE, then write, then verify and wait
      /// for COMPLETED_OK, then switch to boot. The connection is closed on both success and
      /// failure, and the exception is rethrown to Task.
      /// </summary>
      private void ProgramDevice(ref AbstractSRecord Head,ref AbstractSRecord Tail)
      {
        try
        {
          this.CallbackWriteLine("Erasing application image ...");
          this.EraseApplication();
          this.WaitForBootloader(BootloaderStatusResponse.eBootloaderStatus.eBOOTLOADER_STATUS_ERASING_COMPLETE);
          CallbackWriteLine("Erase complete." + Environment.NewLine);
          this.CallbackWriteLine("Loading records ...");
          DateTime Start = DateTime.Now;
          // RecordSent is raised for every record, but only data-sequence records go to the
          // device. Other records, such as device information, are skipped.
          while(Head != null)
          {
            if(this.RecordSent != null)
            {
              this.RecordSent(this,new RecordEventArgs(Head));
            }          
            if(Head is SRecordDataSequence)
            {
              this.SendRecord(Head);
            }
            Head = Head.Next;
          }
          this.CallbackWriteLine("Load complete.");
          // The load time is the tick difference as a TimeSpan, e.g. 83.456 seconds prints as
          // "00:01:23.4560000".
          this.CallbackWriteLine(String.Format("Load time: {0}",(new TimeSpan(DateTime.Now.Ticks - Start.Ticks)).ToString()) + Environment.NewLine);
          this.CallbackWriteLine("Verifying application image ...");
          this.VerifyApplication();
          this.WaitForBootloader(BootloaderStatusResponse.eBootloaderStatus.eBOOTLOADER_STATUS_COMPLETED_OK);
          CallbackWriteLine("Verify complete." + Environment.NewLine);
          this.CallbackWriteLine("Switching to bootloader ...");
          this.SwitchToBoot();
          Connection.Close();          
          CallbackWriteLine("Port closed.");
        }
        catch(Exception x)
        {
          Connection.Close();
          CallbackWriteLine("Port closed.");
          throw(x);
        }
      }

      /// <summary>
      /// While DeviceList is empty, every join prints the prompt, including joins of unsupported
      /// devices. Devices with a listed hardware ID are stored and forwarded through
      /// DeviceJoinedBus with the connection as sender. Any other device is only reported.
      /// </summary>
      private void Connection_DeviceJoinedBus(object o,WatbusEventArgs e)
      {
        if(DeviceList.Count == 0)
        {
          CallbackWriteLine("Select a device ...");
        }
        this.CallbackWriteLine(String.Format("{0}: {1} {2} joined the bus!",e.zone,e.deviceType,e.name));
        switch((eHardwareId)e.hardwareId)
        {
          case eHardwareId.eHARDWARE_ID_RMAP: case eHardwareId.eHARDWARE_ID_RDI: case eHardwareId.eHARDWARE_ID_CC: case eHardwareId.eHARDWARE_ID_RMZ_407: case eHardwareId.eHARDWARE_ID_QSM_MASTER: case eHardwareId.eHARDWARE_ID_RMF: case eHardwareId.eHARDWARE_ID_RMGL: case eHardwareId.eHARDWARE_ID_RMUH: case eHardwareId.eHARDWARE_ID_RMZ_427: case eHardwareId.eHARDWARE_ID_RMPL: case eHardwareId.eHARDWARE_ID_PEDESTAL_CONTROL: case eHardwareId.eHARDWARE_ID_BRICK_INTERFACE: case eHardwareId.eHARDWARE_ID_POWERGLIDE_SR: case eHardwareId.eHARDWARE_ID_POWERGLIDE_ECT: case eHardwareId.eHARDWARE_ID_AC_4_ZONE_ESC_MASTER: case eHardwareId.eHARDWARE_ID_POWERGLIDE_DNT: case eHardwareId.eHARDWARE_ID_POWERGLIDE_JR: case eHardwareId.eHARDWARE_ID_MVP_AIN4: case eHardwareId.eHARDWARE_ID_POWERGLIDE_MASTER: case eHardwareId.eHARDWARE_ID_POWERGLIDE_SLAVE:
            DeviceList.Add(e);
            if(DeviceJoinedBus != null)
            {
              DeviceJoinedBus(o,e);
            }
            break;
          default:
            this.CallbackWriteLine(String.Format("{0} is not supported by this application!",e.partNumber));
            break;
        }
      }

      /// <summary>
      /// The cast throws InvalidCastException for any other IWatbusComplete type. No join handler
      /// is attached here, and DiscoverNetwork then skips discovery, so DeviceList keeps its
      /// current contents.
      /// </summary>
      public void SetConnection(IWatbusComplete Connection)
      {
        this.Connection = (WatbusConnection)Connection;
      }

      /// <summary>
      /// Picks the metadata address from the hardware ID. RDI and CC are left out of this list, so
      /// IDs 119 and 120, like any unlisted ID, get 0x08003000, while the others get 0x08004000.
      /// </summary>
      public void SelectDevice(WatbusEventArgs TargetDevice)
      {
        this.TargetDevice = TargetDevice;
        switch((eHardwareId)TargetDevice.hardwareId)
        {
          case eHardwareId.eHARDWARE_ID_RMAP: case eHardwareId.eHARDWARE_ID_RMZ_407: case eHardwareId.eHARDWARE_ID_QSM_MASTER: case eHardwareId.eHARDWARE_ID_RMF: case eHardwareId.eHARDWARE_ID_RMGL: case eHardwareId.eHARDWARE_ID_RMUH: case eHardwareId.eHARDWARE_ID_RMZ_427: case eHardwareId.eHARDWARE_ID_RMPL: case eHardwareId.eHARDWARE_ID_PEDESTAL_CONTROL: case eHardwareId.eHARDWARE_ID_BRICK_INTERFACE: case eHardwareId.eHARDWARE_ID_POWERGLIDE_SR: case eHardwareId.eHARDWARE_ID_POWERGLIDE_ECT: case eHardwareId.eHARDWARE_ID_AC_4_ZONE_ESC_MASTER: case eHardwareId.eHARDWARE_ID_POWERGLIDE_DNT: case eHardwareId.eHARDWARE_ID_POWERGLIDE_JR: case eHardwareId.eHARDWARE_ID_MVP_AIN4: case eHardwareId.eHARDWARE_ID_POWERGLIDE_MASTER: case eHardwareId.eHARDWARE_ID_POWERGLIDE_SLAVE:
            this.StartOfMetaData = 0x08004000;
            break;
          default:
            this.StartOfMetaData = 0x08003000;
            break;
        }
      }

      /// <summary>
      /// Same address choice as the overload above. An index outside DeviceList throws
      /// ArgumentOutOfRangeException before TargetDevice changes.
      /// </summary>
      public void SelectDevice(int Index)
      {
        this.TargetDevice = DeviceList[Index];
        switch((eHardwareId)TargetDevice.hardwareId)
        {
          case eHardwareId.eHARDWARE_ID_RMAP: case eHardwareId.eHARDWARE_ID_RMZ_407: case eHardwareId.eHARDWARE_ID_QSM_MASTER: case eHardwareId.eHARDWARE_ID_RMF: case eHardwareId.eHARDWARE_ID_RMGL: case eHardwareId.eHARDWARE_ID_RMUH: case eHardwareId.eHARDWARE_ID_RMZ_427: case eHardwareId.eHARDWARE_ID_RMPL: case eHardwareId.eHARDWARE_ID_PEDESTAL_CONTROL: case eHardwareId.eHARDWARE_ID_BRICK_INTERFACE: case eHardwareId.eHARDWARE_ID_POWERGLIDE_SR: case eHardwareId.eHARDWARE_ID_POWERGLIDE_ECT: case eHardwareId.eHARDWARE_ID_AC_4_ZONE_ESC_MASTER: case eHardwareId.eHARDWARE_ID_POWERGLIDE_DNT: case eHardwareId.eHARDWARE_ID_POWERGLIDE_JR: case eHardwareId.eHARDWARE_ID_MVP_AIN4: case eHardwareId.eHARDWARE_ID_POWERGLIDE_MASTER: case eHardwareId.eHARDWARE_ID_POWERGLIDE_SLAVE:
            this.StartOfMetaData = 0x08004000;
            break;
          default:
            this.StartOfMetaData = 0x08003000;
            break;
        }
      }

      /// <summary>
      /// Addresses the ADU by the target's device type and zone, with GenericResponse as the
      /// callback. Only DATA_EXPECTING_REPLY blocks; it either returns the parsed reply or throws
      /// "No response" after the timeout. Other types return at once with whatever Response holds,
      /// which is null unless the callback has already run.
      /// </summary>
      private WatbusAduFrame SendFrame(WatbusAduFrame Request)
      {
        // Cleared first so a reply from an earlier exchange is never returned for this request.
        Response = null;
        WatbusLinkFrameType LinkFrameType;
        if(Request.LduFrameType == WatbusLduFrame.eLduFrameType.eLDU_FRAME_TYPE_DATA_NOT_EXPECTING_REPLY)
        {
          LinkFrameType = WatbusLinkFrameType.eWATBUS_NOT_EXPECTING_REPLY;
        }
        else
        {
          LinkFrameType = WatbusLinkFrameType.eWATBUS_EXPECTING_REPLY;
        }
        Connection.SendFrame(TargetDevice.deviceType,(byte)TargetDevice.zone,LinkFrameType,Request.Adu,new GenericResponse(GenericResponse));
        // Every LDU type other than NOT_EXPECTING_REPLY is sent as expecting a reply at the link
        // level, but only DATA_EXPECTING_REPLY waits here.
        if(Request.LduFrameType == WatbusLduFrame.eLduFrameType.eLDU_FRAME_TYPE_DATA_EXPECTING_REPLY)
        {
          if(!SemSynchronousSend.WaitOne(cWAIT_FOR_RESPONSE_TIMEOUT_MS))
          {
            throw new Exception("No response");
          }
        }
        return Response;
      }

      /// <summary>
      /// An OK status parses the ADU into a typed frame. RESPONSE_NOT_SENT leaves Response
      /// unchanged, and any other status sets it to null. The semaphore is released in every case,
      /// so SendFrame wakes on failures as well as replies.
      /// </summary>
      private void GenericResponse(byte []Adu, CallbackStatusInfo statusInfo)
      {
        if(statusInfo.Status == CallbackStatus.WATBUS_CB_STATUS_OK)
        {
          Response = WatbusAduFrame.ConstructAduFrame(Adu);	
        }       
        else if(statusInfo.Status != CallbackStatus.WATBUS_CB_STATUS_RESPONSE_NOT_SENT)
        {
          Response = null;
          System.Diagnostics.Debug.WriteLine("Null response");
        }        
        SemSynchronousSend.Release();
      }

      private void EraseApplication()
      {   
        EraseApplicationRequest Request = new EraseApplicationRequest();
        // A reply of another frame type makes this cast throw InvalidCastException; a null reply
        // passes through.
        EraseApplicationResponse Response = (EraseApplicationResponse)this.SendFrame(Request);
        System.Diagnostics.Debug.WriteLine(Response);
      }

      /// <summary>
      /// Polls the bootloader status. A null reply waits one second and asks again, the wanted
      /// status returns, FAILURE throws, and any other status waits one second and recurses. There
      /// is no limit on the polls, but a timeout in SendFrame throws and ends the wait.
      /// </summary>
      private void WaitForBootloader(BootloaderStatusResponse.eBootloaderStatus Status)
      {
        BootloaderStatusRequest Request = new BootloaderStatusRequest();
        BootloaderStatusResponse Response;
        do
        {
          Response = (BootloaderStatusResponse)this.SendFrame(Request);
          if(Response == null)
          {
            Thread.Sleep(1000);
          }
        }while(Response == null);
        System.Diagnostics.Debug.WriteLine(Response.Status);
        if(Response.Status == Status)
        {
        }
        else if(Response.Status == BootloaderStatusResponse.eBootloaderStatus.eBOOTLOADER_STATUS_FAILURE)
        {
          throw new Exception(String.Format("Wait failed: {0}",Status));
        }
        else
        {
          Thread.Sleep(1000);
          WaitForBootloader(Status);
        }
      }    

      /// <summary>
      /// The same request is resent until a FlashDataResponse echoes the request's address, at
      /// most cSEND_RECORD_TRIES times; then, as on a timeout exception from SendFrame, which is
      /// not caught here, the update ends.
      /// </summary>
      private void SendRecord(AbstractSRecord Record)
      {
        FlashDataRequest Request = new FlashDataRequest(Record);                       
        FlashDataResponse Response;
        int Tries = 0;
        do
        {
          WatbusAduFrame Frame = this.SendFrame(Request);
          // A reply of another frame type becomes null here and counts as a failed try.
          Response = Frame as FlashDataResponse;
          if((Response != null)&&(Response.Address == Request.Address))
          {
            return;
          }
          else if(++Tries == cSEND_RECORD_TRIES)
          {
            throw new Exception(String.Format("Record at {0} not accepted",Record.AddressString));
          }
          else
          {
            System.Diagnostics.Debug.WriteLine("do over");
          }
        }while(true);
      }  

      private void VerifyApplication()
      {      
        VerifyApplicationRequest Request = new VerifyApplicationRequest();
        // The reply is not compared here, and an error reply leaves it null; WaitForBootloader
        // then polls for COMPLETED_OK.
        BootloaderStatusResponse Response = (BootloaderStatusResponse)this.SendFrame(Request);	
        if(Response != null)
        {
          System.Diagnostics.Debug.WriteLine(Response.Status);        
        }
      }      

      /// <summary>
      /// Waits 100 ms after sending, before ProgramDevice closes the connection.
      /// </summary>
      private void SwitchToBoot()
      {      
        SwitchToBootRequest Request = new SwitchToBootRequest();
        this.SendFrame(Request);			
        Thread.Sleep(100);
      }

      /// <summary>
      /// Same send-then-wait steps as SwitchToBoot, with a reset request.
      /// </summary>
      private void SoftwareReset()
      {      
        SoftwareResetRequest Request = new SoftwareResetRequest();
        this.SendFrame(Request);			
        Thread.Sleep(100);
      }

      /// <summary>
      /// Raises Status on the calling thread, which during an update is the update thread.
      /// Exceptions from subscribers are swallowed, so a failing display handler cannot stop
      /// discovery or programming.
      /// </summary>
      private void CallbackWriteLine(String Message)
      {
        try
        {
          if(this.Status != null)
          {
            this.Status(this,new StatusEventArgs(Message));
          }
        }
        catch
        {	
        }			
      }		
    }
}
