using System;
using System.Drawing;
using System.IO;
using System.Text;
using Xunit;

namespace Visualizer.Tests.SuperResolution
{
    public class SuperResolutionTests
    {
        [Fact]
        public void InferenceUpscalesThePictureWithTheLoadedModel()
        {
            string modelPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".onnx");
            File.WriteAllBytes(modelPath, upscaleModel());

            var superResolution = new com.dormetro.windows.SuperResolution.SuperResolution(modelPath);
            // The file is deleted straight after the constructor, so the test relies on the model
            // having been loaded by then.
            File.Delete(modelPath);

            using (Bitmap picture = new Bitmap(3, 2))
            {
                for (int y = 0; y < 2; y++)
                {
                    for (int x = 0; x < 3; x++)
                    {
                        // Every channel stays within 0..255: red is 10, 50, 90, green 20, 120,
                        // blue 200, 170, 140.
                        picture.SetPixel(x, y, Color.FromArgb(255, 40 * x + 10, 100 * y + 20, 200 - 30 * x));
                    }
                }

                byte[] result = superResolution.Inference(picture);

                // 6 x 4 BGRA pixels: every source pixel becomes a 2 x 2 block.
                Assert.Equal(6 * 4 * 4, result.Length);
                for (int y = 0; y < 4; y++)
                {
                    for (int x = 0; x < 6; x++)
                    {
                        // With nearest resizing, result pixel (x, y) copies source pixel (x / 2, y
                        // / 2).
                        Color source = picture.GetPixel(x / 2, y / 2);
                        // For example, (5, 3) gives 4 * 23 = 92, the last pixel of the 96 bytes.
                        int i = 4 * (y * 6 + x);
                        Assert.Equal(new byte[] { source.B, source.G, source.R, 255 },
                            new[] { result[i], result[i + 1], result[i + 2], result[i + 3] });
                    }
                }
            }
        }

        // An ONNX model, written as protobuf by hand: Y = Resize(X, scales = [1, 2, 2, 1]), nearest, X is NHWC float.
        private static byte[] upscaleModel()
        {
            byte[] scales = new byte[16];
            float[] values = { 1f, 2f, 2f, 1f };
            // BlockCopy keeps machine byte order, while raw_data is read as little-endian, so this
            // relies on a little-endian host.
            Buffer.BlockCopy(values, 0, scales, 0, 16);

            // NodeProto fields: 1 input, 2 output, 4 op_type, 5 attribute. The empty second input
            // leaves out Resize's optional roi, so "scales" is the third. The attribute has 1
            // name, 4 string value, 20 type = 3 (STRING).
            byte[] node = concat(text(1, "X"), text(1, ""), text(1, "scales"), text(2, "Y"), text(4, "Resize"),
                message(5, concat(text(1, "mode"), bytes(4, Encoding.UTF8.GetBytes("nearest")), varint(20, 3))));
            // TensorProto fields: 1 dims = [4], 2 data_type = 1 (FLOAT), 8 name, 9 raw_data.
            byte[] initializer = concat(varint(1, 4), varint(2, 1), text(8, "scales"), bytes(9, scales));
            // Input type is a float tensor with shape [1, h, w, 3]; "h" and "w" are symbolic, so
            // any picture size is accepted.
            byte[] input = concat(text(1, "X"), message(2, message(1, concat(varint(1, 1), message(2, concat(
                message(1, varint(1, 1)), message(1, text(2, "h")), message(1, text(2, "w")), message(1, varint(1, 3))))))));
            byte[] output = concat(text(1, "Y"), message(2, message(1, varint(1, 1))));
            // GraphProto fields: 1 node, 2 name, 5 initializer, 11 input, 12 output.
            byte[] graph = concat(message(1, node), text(2, "upscale"), message(5, initializer), message(11, input), message(12, output));

            // ModelProto fields: 1 ir_version = 7, 7 graph, 8 opset_import with the default domain
            // "" at version 13.
            return concat(varint(1, 7), message(7, graph), message(8, concat(text(1, ""), varint(2, 13))));
        }

        private static byte[] varint(int field, long value)
        {
            // The tag is field << 3 | wire type: 0 for a varint, 2 for length-delimited bytes.
            return concat(rawVarint((field << 3) | 0), rawVarint(value));
        }

        private static byte[] text(int field, string value)
        {
            return bytes(field, Encoding.UTF8.GetBytes(value));
        }

        private static byte[] message(int field, byte[] value)
        {
            return bytes(field, value);
        }

        private static byte[] bytes(int field, byte[] value)
        {
            return concat(rawVarint((field << 3) | 2), rawVarint(value.Length), value);
        }

        private static byte[] rawVarint(long value)
        {
            var stream = new MemoryStream();
            // Seven bits per byte, lowest first, with the high bit marking that more follow; 300
            // becomes 0xAC 0x02. Do-while makes 0 write one 0x00 byte.
            do
            {
                byte b = (byte) (value & 0x7f);
                value >>= 7;
                stream.WriteByte(value != 0 ? (byte) (b | 0x80) : b);
            } while (value != 0);
            return stream.ToArray();
        }

        private static byte[] concat(params byte[][] parts)
        {
            var stream = new MemoryStream();
            foreach (byte[] part in parts)
            {
                stream.Write(part, 0, part.Length);
            }
            return stream.ToArray();
        }
    }
}
