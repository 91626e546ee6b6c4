/*
 * Extension helpers that turn raw receiver message data into typed values. They test bit flags,
 * cast integers to enums, derive capability flags from a model string, and re-deserialize JSON
 * elements into concrete types.
 */
using System.Text.Json;
using Models;
using System.Text.RegularExpressions;

namespace WelteRexOemService {
    public static class MessageExtensions {
        /// <summary>
        /// Returns 1 only when every bit of offset is set in data. For example, data 0b0110 with
        /// offset 0b0100 gives 1, and offset 0b1001 gives 0. An offset of 0 always gives 1.
        /// </summary>
        public static uint GetFieldULong(this uint data, uint offset) {
            if ((data & offset) != offset) {
                return 0;
            }

            return 1;
        }

        public static T GetFieldEnum<T>(this uint data) {
            return (T) (object) (int) data;
        }

        public static ModelInfo GetModelInfo(string model) {
            if (string.IsNullOrEmpty (model) || model.Equals("INVALID AUTH CODE")) {
                return new ModelInfo {
                    Span = false,
                    LBand = false,
                    Heading = false
                };
            }

            // Span is true if any character is 'P' or a digit. Heading is false only when the
            // fifth character is 'N'.
            return new ModelInfo {
                Span = Regex.IsMatch (model, @"[P\d]"),
                LBand = model[0] == 'D' && model[1] == 'S',
                Heading = !(model[4] == 'N'),
                SecPos = model[1] == 'D' && model[3] == 'R' && model[4] == 'Z'
            };
        }

        public static T Convert<T>(this object data) {
            // data must be a boxed JsonElement, or the cast throws.
            return JsonSerializer.Deserialize<T> (((JsonElement) data).GetRawText ());
        }
    }
}
