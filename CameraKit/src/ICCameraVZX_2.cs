/*
 * Gives the USB-C VZ-X variant its own model names; audio gating and snapshot polling come
 * unchanged from ICCameraVZX.
 */
namespace com.dormetro.windows.CameraKit
{
	public	class	ICCameraVZX_2: ICCameraVZX
	{
		public override string Model   { get { return	"DORMETRO VZ-X (USB-C)";	}}
		public override string ShortModel  { get { return	"VZ-X (USB-C)";	} }

		public	ICCameraVZX_2(object	device)	: base(device)
		{
		}
	}
}
