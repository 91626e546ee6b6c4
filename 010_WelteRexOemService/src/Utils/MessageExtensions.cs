/*
 * Standalone helpers for bit tests, int-to-enum casts, receiver model flags and JSON conversion;
 * none of them keeps state.
 */
using System;
using System.Text.Json;
using System.Text.RegularExpressions;
using Models;

namespace WelteRexOemService.Utils
{
    public static class MessageExtensions
    {
        public static uint GetFieldULong(this uint data, uint offset)
        {
            // Returns 1 only when every bit of the mask is set. For example, data 0b1011 with
            // offset 0b0011 gives 1, and an offset of 0 always gives 1.
            if ((data & offset) == offset)
            {
                return 1;
            }

            return 0;
        }

        public static T GetFieldEnum<T>(this uint data)
        {
            return (T) (object) (int) data;
        }

        public static ModelInfo GetModelInfo(string model)
        {
            if (string.IsNullOrEmpty(model) || model.Equals("INVALID AUTH CODE"))
            {
                return new ModelInfo {Span = false, LBand = false, Heading = false};
            }
            return new ModelInfo
            {
                Span = Regex.IsMatch(model, @"[P\d]"),
                LBand = model[0] == 'D' && model[1] == 'S',
                Heading = model[4] != 'N',
                SecPos = model[1] == 'D' && model[3] == 'R' && model[4] == 'Z',
            };
        }

        public static T Convert<T>(this object data)
        {
            return JsonSerializer.Deserialize<T>(((JsonElement)data).GetRawText());
        }
    }
}
