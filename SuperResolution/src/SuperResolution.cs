/*
 * Runs an ONNX super-resolution model on images. Bitmap pixels are read as 4-byte pixels and
 * scaled to floats in [0,1], with the fourth byte dropped. They are passed as one 1×height×width×3
 * tensor to the session. The first output is scaled back to 4-byte pixels with the fourth byte set
 * to 255. The session is built in the constructor and rebuilt whenever ModelPath is set.
 */
using System;
using Microsoft.ML.OnnxRuntime;
using System.Collections.Generic;
using System.Linq;
using Microsoft.ML.OnnxRuntime.Tensors;
using System.Runtime.InteropServices;
using Size = System.Drawing.Size;
using System.Drawing.Imaging;
using System.Drawing;

namespace com.dormetro.windows.SuperResolution
{
    public class SuperResolution
    {
        private const int modelChannels = 3;

        /// <summary>
        /// 模型路徑
        /// </summary>
        private string _modelPath;
        public string ModelPath
        {
            get
            {
                return _modelPath;
            }
            set
            {
                _modelPath = value;
                // A failed rebuild leaves the previous session in place, because sess is only
                // assigned on success.
                CreateSession();
            }
        }

        /// <summary>
        /// onnx inference session
        /// </summary>
        private InferenceSession sess;

        public InferenceSession Session
        {
            get
            {
                return this.sess;
            }
        }

        public SuperResolution(string  modelPath)
        {
            _modelPath = modelPath;
            CreateSession();
        }

        private void CreateSession()
        {
            // All graph optimizations are disabled, so the model runs as stored.
            var options = new SessionOptions
            {
                // 指定計算圖的優化策略
                GraphOptimizationLevel = GraphOptimizationLevel.ORT_DISABLE_ALL
            };

            try
            {
                sess = new InferenceSession(_modelPath, options);
            }
            catch (Exception ex)
            {
                // Failure is only printed, and sess keeps its old value, which is null after a
                // failed constructor call.
                Console.WriteLine($"Exception at create session : {ex}");
            }
        }

        public byte[] Inference(Bitmap bitmap)
        {
            var src = ExtractPixel(bitmap);

            return Inference(src, bitmap.Width, bitmap.Height);
        }

        /// <summary>
        /// srcArr must hold width×height pixels of 4 bytes each with no row padding, since the
        /// tensor shape comes from width and height alone.
        /// </summary>
        public byte[] Inference(byte[] srcArr, int width, int height)
        {
            var inputMetadata = sess.InputMetadata;
            var container = new List<NamedOnnxValue>();
            var input = ByteToFloat(srcArr);
            foreach (var name in inputMetadata.Keys)
            {
                var tensor = new DenseTensor<float>(input, new int[] { 1, height , width, modelChannels }, false);
                container.Add(NamedOnnxValue.CreateFromTensor<float>(name, tensor));
                // Only the first input name receives the tensor.
                break;
            }
            using (var res = sess.Run(container))
            {
                foreach (var r in res)
                {
                    // Only the first output is converted, read as 3 floats per pixel.
                    return ConvertToByte(r.AsTensor<float>().ToArray());
                }
            }
            // Reached only when the model produced no outputs.
            return null;
        }

        private byte[] ConvertToByte(float[] src)
        {
            // Each 3-float pixel becomes 4 bytes; for example, 12 floats give 4 pixels and 16
            // bytes.
            byte[] des = new byte[src.Length / modelChannels * 4];
            System.Threading.Tasks.Parallel.For(0, src.Length / modelChannels, (i) =>
            {
                des[4 * i] = Denorm(src[modelChannels * i]);
                des[4 * i + 1] = Denorm(src[modelChannels * i + 1]);
                des[4 * i + 2] = Denorm(src[modelChannels * i + 2]);
                des[4 * i + 3] = 255;
            });

            return des;
        }

        public byte Denorm(float src)
        {
            // For example, 0.5 becomes 127.5 and is truncated to 127, while values below 0 or
            // above 1 clamp to 0 or 255.
            float unorm = src * 255.0f;
            unorm = Math.Max(0, Math.Min(255, (unorm)));
            return (byte)unorm;
        }

        private byte[] ExtractPixel(Bitmap src)
        {
            Rectangle rect = new System.Drawing.Rectangle(0, 0, src.Width, src.Height);
            // Format32bppArgb stores each pixel in memory as B, G, R, A, so the model receives
            // channels in that order.
            BitmapData bmpData = src.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            // For 32-bit pixels the stride is width×4, so the copy holds no padding between rows.
            int length = Math.Abs(bmpData.Stride) * src.Height;
            byte[] data = new byte[length];
            Marshal.Copy(bmpData.Scan0, data, 0, length);
            src.UnlockBits(bmpData);
            return data;
        }

        public float[] ByteToFloat (byte[] src)
        {
            // For example, 8 bytes are 2 pixels and give 6 floats, skipping byte 4i+3 of each
            // pixel.
            float[] floatValues = new float[src.Length / 4 * modelChannels];

            for (int i = 0; i < src.Length/4; i++)
            {
                floatValues[modelChannels * i] = src[4* i] / 255.0f;
                floatValues[modelChannels * i + 1] = src[4 * i + 1] / 255.0f;
                floatValues[modelChannels * i + 2] = src[4 * i + 2] / 255.0f;
            }

            return floatValues;
        }
    }
}
