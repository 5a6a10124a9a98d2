/*
 * Static helpers that convert between Unity colors and hex strings. Each color channel becomes two
 * uppercase hex digits. Strings of 8, 6, 4 or 3 hex digits parse back into a Color32.
 * ApplyColorFromHexStrng fits an input field's text to a fixed length, parses it, and passes the
 * color to a callback.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace Telreto.UI
{
    /// <summary>
    /// Color的16进制字符串转换函数
    /// </summary>
    public static class HexColorHelper 
    {
        public delegate void OnApplyColor(Color32 newColor);

        public static Color value;
        #region 颜色-》字符串
        public static string ColorToHexStringRGBA(Color32 color)
        {
            return color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2") + color.a.ToString("X2");
        }

        public static string ColorToHexStringRGB(Color color)
        {
            // Float channels in the 0..1 range are scaled by 255 and truncated, so 0.5 becomes 127
            // and then "7F".
            return ColorToHexStringRGB((int)(255.0f * color.r), (int)(255.0f * color.g), (int)(255.0f * color.b));
        }

        public static string ColorToHexStringRGB(Color32 color)
        {
            return ColorToHexStringRGB(color.r, color.g, color.b);
        }

        public static string ColorToHexStringRGB(int r, int g, int b)
        {
            // "X2" pads to two uppercase digits, so 10 becomes "0A" and 255 becomes "FF".
            return r.ToString("X2") + g.ToString("X2") + b.ToString("X2");
        }
        #endregion

        #region 字符串--》颜色
        //colorString - any hex string: RRGGBBAA, RRGGBB, RGBA, RGB
        public static Color32 HexStringToColor(string colorString, byte alpha = 255)
        {
            // Parsing happens before the length check, so non-hex characters throw FormatException
            // first. An eight-digit value with its top bit set parses as a negative int, but the
            // "& 0xFF" masks below still extract each byte correctly.
            int value = int.Parse(colorString, NumberStyles.HexNumber);

            Color32 color;
            if (colorString.Length == 8) //RRGGBBAA
                color = new Color32((byte)(value >> 24 & 0xFF), (byte)(value >> 16 & 0xFF), (byte)(value >> 8 & 0xFF), (byte)(value & 0xFF));
            else if (colorString.Length == 6) //RRGGBB
                color = new Color32((byte)(value >> 16 & 0xFF), (byte)(value >> 8 & 0xFF), (byte)(value & 0xFF), alpha);
            else if (colorString.Length == 4) //RGBA
                color = new Color32((byte)((value >> 12 & 0xF) * 0x11), (byte)((value >> 8 & 0xF) * 0x11), (byte)((value >> 4 & 0xF) * 0x11), (byte)((value & 0xF) * 0x11));
            else if (colorString.Length == 3) //RGB
                color = new Color32((byte)((value >> 8 & 0xF) * 0x11), (byte)((value >> 4 & 0xF) * 0x11), (byte)((value & 0xF) * 0x11), alpha);
            else
                throw new FormatException("Support only RRGGBBAA, RRGGBB, RGBA, RGB formats");

            return color;
        }
        //用于颜色填写input Field的数据
        public static void ApplyColorFromHexStrng(ref string hexString, int hexFieldCharLimit, byte originalAlpha, OnApplyColor onApplyColor)
        {
            try
            {
                // Short input is padded with '0' on the right. With a limit of 6, "FF" becomes
                // "FF0000", which is pure red.
                if (hexString.Length < hexFieldCharLimit)
                    hexString += new string('0', hexFieldCharLimit - hexString.Length);
                
                if (hexString.Length > hexFieldCharLimit)
                    hexString = hexString.Substring(0, hexFieldCharLimit);

                // After padding or truncating, the length always equals the limit. The caller's
                // string has already been rewritten by this point, even if parsing then fails.
                // Parse errors, an unsupported limit such as 5, a null string and exceptions
                // thrown by the callback are all swallowed by the empty catch, so the callback
                // simply isn't called.
                if (hexString.Length == hexFieldCharLimit)
                {
                    Color32 newColor = HexStringToColor(hexString, originalAlpha);
                    onApplyColor(newColor);
                }
            }
            catch { }
        }    
        #endregion
    }
}
