/*
 * Tracks an error code string and a list of error entries, each pairing an error value with a
 * display name and a status. The default constructor seeds the list, the copy constructor
 * duplicates it, and equality compares the code and then the list in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Models
{
    public struct ErrorStruct : IEquatable<ErrorStruct>
    {
        public ErrorEnum Error { get; set; }
        public string Type { get; set; }
        public StatusType Status { get; set; }
        public ErrorStruct(ErrorEnum error, string type, StatusType status)
        {
            this.Error = error;
            this.Type = type;
            this.Status = status;
        }
        public bool Equals(ErrorStruct other)
        {
            return this.Error.Equals(other.Error) && this.Type.Equals(other.Type) && this.Status.Equals(other.Status);
        }
    }
    public class ErrorStatus : IModel, IEquatable<ErrorStatus>
    {
        public ModelId Id => ModelId.ErrorStatus;
        public string ErrorCode { get; set; }
        public List<ErrorStruct> Errors { get; set; }

        public ErrorStatus()
        {
            // Formats zero as eight hex digits, giving "00000000".
            ErrorCode = $"{0:X8}";
            Errors = new List<ErrorStruct>();
            // Adds nine entries for enum values 1 through 9, each named by GetTypeName and marked
            // StatusType.OK.
            for (var i = 1; i < 10; i++)
            {
                Errors.Add(new ErrorStruct { Error = (ErrorEnum)i, Type = GetTypeName((ErrorEnum)i), Status = StatusType.OK });
            }
        }

        public ErrorStatus(ErrorStatus other)
        {
            ErrorCode = other.ErrorCode;
            if (other.Errors != null)
            {
                // Copies into a new list, so later adds or removes on either side do not affect
                // the other; ErrorStruct is a struct, so the entries are copied by value.
                Errors = new List<ErrorStruct>(other.Errors);
            }
        }

        public bool Equals(ErrorStatus other)
        {
            if (other == null)
            {
                return false;
            }
            // The lists must match element by element in the same order, so the same entries in a
            // different order compare unequal.
            return ErrorCode == other.ErrorCode && Errors.SequenceEqual(other.Errors);
        }

        /// <summary>
        /// Maps an error value to its display name; any value without a case gives an empty string.
        /// </summary>
        private string GetTypeName(ErrorEnum error)
        {
            switch (error)
            {
                case ErrorEnum.TEMPERATURE_WARNING:
                    return "Temperature Warning";
                case ErrorEnum.CPU_OVERLOAD:
                    return "CPU Overload";
                case ErrorEnum.COM_PORT_OVERRUN:
                    return "COM Port Overrun";
                case ErrorEnum.LINK_OVERRUN:
                    return "Link Overrun";
                case ErrorEnum.INPUT_OVERRUN:
                    return "Input Overrun";
                case ErrorEnum.ANTENNA_GAIN_OUT_OF_RANGE:
                    return "Antenna Gain Out Of Range";
                case ErrorEnum.INTERFERENCE:
                    return "Interference";
                case ErrorEnum.ALMANAC_UNKNOWN:
                    return "Almanac Unknown";
                case ErrorEnum.RESOURCE_WARNING:
                    return "Resource Warning";
                default:
                    return string.Empty;
            }
        }
    }
}
