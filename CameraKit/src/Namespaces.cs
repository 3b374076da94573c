// Namespaces the files import but take nothing from: USBLibrary (the HID library's former namespace, now
// com.dormetro.windows.USBLibrary), com.dormetro.windows.DShowLib (DORMETRO's DirectShow library, whose part CameraKit uses
// is com.dormetro.tools.ICCaptureSession over DirectShowLib) and ELSALIN.CameraKit (a third party's, not served).
namespace USBLibrary
{
}

namespace com.dormetro.windows.DShowLib
{
}

namespace ELSALIN.CameraKit
{
}
