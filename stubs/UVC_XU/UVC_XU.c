/*
 * Stand-in for UVC_XU.dll, DORMETRO's native access to a camera's UVC extension unit (the XU commands of the V4K,
 * VZ-R, VZ-X, Ziggi-HD Plus, Do-Cam, Totem models). No extension-unit device is reachable here: every call answers
 * -1 ("no such device"), as the real library does when the device is not present, and touches neither data nor handle.
 */
typedef struct
{
    unsigned int data1;
    unsigned short data2;
    unsigned short data3;
    unsigned char data4[8];
} GUID;

int UVC_XU(int vid, int pid, const unsigned char *devicePath, GUID guid, int nodeId, int cmdId, int mode,
           unsigned char *data, int dataLength, void **deviceHandle)
{
    (void)vid; (void)pid; (void)devicePath; (void)guid; (void)nodeId; (void)cmdId; (void)mode;
    (void)data; (void)dataLength; (void)deviceHandle;
    return -1;
}
