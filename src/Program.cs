/*
 * Polls a parallel port's status and control registers and turns pin level changes into window
 * messages. Main reads the port address, the target window handle and the start and stop codes
 * from an ini file whose folder comes from the registry. It then loads each pin's on and off codes
 * into one shared table. A loop rereads the handle on every pass and exits when it is zero. Each
 * changed pin posts its code as the lParam of a WM_COMMAND message, and any exception in the loop
 * posts the stop code.
 */
using System.Runtime.InteropServices;
using System;
using System.Text;
using Microsoft.Win32;
using System.Threading;

public class Program
{
    [DllImport("inpout32.DLL", EntryPoint = "Out32")]
    public static extern void Output(
        int adress,
        int value);
    [DllImport("inpout32.DLL", EntryPoint = "Inp32")]
    public static extern int Input(
        int adress);
    [DllImport("User32.DLL", EntryPoint = "PostMessage")]
    public static extern int PostMessage(
        int hWnd,
        int Msg,
        int wParam,
        int lParam);
    [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
    private static extern int GetPrivateProfileString(string section,
    string key, string def, StringBuilder retVal,
    int size, string filePath);

    public static void Main ()
    {
        int adress = 888; int statusValue; int controlValue;
        int oldStatusValue = 255; int oldControlValue = 255; int command;
        int[] statusPins = new int[5] {10,11,12,13,15};
        int[] controlPins = new int[4] {1,14,16,17};
        // Rows are connector pin numbers. The columns are the bit mask, the current masked level,
        // the last handled level, the code for a nonzero level and the code for a zero level.
        int[,] pins = new int[25,5];
        pins[1,0] = 1; pins[10,0] = 64; pins[11,0] = 128; pins[12,0] = 32; pins[13,0] = 16;
        pins[14,0] = 2; pins[15,0] = 8; pins[16,0] = 4; pins[17,0] = 8;
        pins[1,1] = 255; pins[10,1] = 255; pins[11,1] = 255; pins[12,1] = 255; pins[13,1] = 255;
        pins[14,1] = 255; pins[15,1] = 255; pins[16,1] = 255; pins[17,1] = 255;
        // Column 2 starts at 255, which never equals a masked single bit, so the first processed
        // read handles every pin.
        pins[1,2] = 255; pins[10,2] = 255; pins[11,2] = 255; pins[12,2] = 255; pins[13,2] = 255;
        pins[14,2] = 255; pins[15,2] = 255; pins[16,2] = 255; pins[17,2] = 255;
        string section="Handle";
        string key="pin";
        StringBuilder retVal=new StringBuilder(255);
        string filePath="csharp.ini";
        string def="0";
        int hWnd;
        // 0x111 is WM_COMMAND, and wParam stays 0 for every message posted.
        int uMsg = 0x111;
        int wParam = 0;
        int lParam;

        Thread.CurrentThread.Name = "PCLCREADLPT";

        // If this key or value is missing, the call throws outside the try block, so the stop code
        // is never posted.
        RegistryKey installKey = Registry.ClassesRoot.OpenSubKey("PC Lap Counter", false);
        filePath = installKey.GetValue("INSTALLDIR").ToString()+"\\csharp.ini";
        // A missing ini key returns the default "0". For rclpt1 that means a zero handle.
        key = "adress"; GetPrivateProfileString(section,key,def,retVal,1024,filePath);
        adress = int.Parse(retVal.ToString());
        key = "rclpt1"; GetPrivateProfileString(section,key,def,retVal,1024,filePath);
        hWnd = int.Parse(retVal.ToString());
        key = "csharp_start"; GetPrivateProfileString(section,key,def,retVal,1024,filePath);
        lParam = int.Parse(retVal.ToString());

        if ( lParam > 0 )
        {
        PostMessage(hWnd,uMsg,wParam,lParam);
        }

        foreach (int i in statusPins)
        {
        key = "pin"+i; GetPrivateProfileString(section,key,def,retVal,1024,filePath);
        pins[i,3] = int.Parse(retVal.ToString());

        key = "pinoff"+i; GetPrivateProfileString(section,key,def,retVal,1024,filePath);
        pins[i,4] = int.Parse(retVal.ToString());
        }

        foreach (int j in controlPins)
        {
        key = "pin"+j; GetPrivateProfileString(section,key,def,retVal,1024,filePath);
        pins[j,3] = int.Parse(retVal.ToString());

        key = "pinoff"+j; GetPrivateProfileString(section,key,def,retVal,1024,filePath);
        pins[j,4] = int.Parse(retVal.ToString());
        }

        try
        {
        while(true)
        {
        // The handle is reread on every pass, so setting rclpt1 to 0 in the file ends the program.
        key = "rclpt1"; GetPrivateProfileString(section,key,def,retVal,1024,filePath);
        hWnd = int.Parse(retVal.ToString());
        if (hWnd == 0)
            {
            Environment.Exit(0);
            }

        // The status register is at base+1 and the control register at base+2. With base 888,
        // these reads are 889 and 890.
        statusValue = Input(adress+1);
        controlValue = Input(adress+2);

        if ( statusValue != oldStatusValue )
            {
            foreach (int i in statusPins)
            {
            // For example, pin 11 has mask 128. A status of 0x80 gives 128, which differs from a
            // stored 0, so pin 11's code from column 3 is posted.
            pins[i,1] = statusValue & pins[i,0];
            if ( pins[i,1] != pins[i,2] )
                {
                    if ( pins[i,1] == 0 )
                    {
                    command = pins[i,4];
                    }
                    else
                    {
                    command = pins[i,3];
                    }

                    // A code of zero or less posts nothing, but the new level is still stored.
                    if ( command > 0 )
                    {
                        PostMessage(hWnd,uMsg,wParam,command);
                    }
                pins[i,2] = pins[i,1];
                }
            }
            }
        if ( controlValue != oldControlValue )
            {
            foreach (int j in controlPins)
            {
            pins[j,1] = controlValue & pins[j,0];
            if ( pins[j,1] != pins[j,2] )
                {
                    if ( pins[j,1] == 0 )
                    {
                    command = pins[j,4];
                    }
                    else
                    {
                    command = pins[j,3];
                    }

                    if ( command > 0 )
                    {
                        PostMessage(hWnd,uMsg,wParam,command);
                    }
                pins[j,2] = pins[j,1];
                }
            }
            }
        // Keeping the raw register values lets an unchanged read skip the per-pin checks.
        oldStatusValue = statusValue;
        oldControlValue = controlValue;
        Thread.Sleep(1);
        }
        }
        catch
        {
        // This runs on any exception in the loop, such as a non-numeric ini value. It uses the
        // last handle read.
        key = "csharp_stop"; GetPrivateProfileString(section,key,def,retVal,1024,filePath);
        lParam = int.Parse(retVal.ToString());
        if ( lParam > 0 )
        {
        PostMessage(hWnd,uMsg,wParam,lParam);
        }
        }
    }
}
