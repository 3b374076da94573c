/*
 * Declares a public class in the Visualizer namespace that has no fields or methods.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

using Emgu.CV;
using Emgu.CV.Structure;
using Emgu.CV.CvEnum;

namespace com.dormetro.windows.Visualizer
{
    public class ICOCRController
    {


        
    }
}
