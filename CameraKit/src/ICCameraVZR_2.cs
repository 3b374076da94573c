/*
 * Gives the USB-C VZ-R variant its own model names; everything else is inherited unchanged from
 * ICCameraVZR.
 */
namespace com.dormetro.windows.CameraKit
{
	public	class	ICCameraVZR_2: ICCameraVZR
	{
		public override string Model   { get { return	"DORMETRO VZ-R (USB-C)";	}}
		public override string ShortModel  { get { return	"VZ-R (USB-C)";	} }

		public	ICCameraVZR_2(object	device)	: base(device)
		{
		}
	}
}
