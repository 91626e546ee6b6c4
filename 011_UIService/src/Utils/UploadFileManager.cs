/*
 * Static checks on a multipart section's Content-Disposition header: whether it carries a file, a
 * plain form field, or a file name matching the expected package pattern. For non-null form-data
 * headers, the first two checks are exact complements; a null header fails every check.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Net.Http.Headers;
using System;
using System.Text.RegularExpressions;

namespace UIService.Utils
{
    public static class UploadFileManager
    {
        public static readonly string TmpFolderPath = "/apps/software";

        public static bool HasFileContentDisposition(ContentDispositionHeaderValue contentDisposition)
        {
            // The type is compared ordinally and case-sensitively, so only exactly "form-data"
            // passes; either FileName or FileNameStar being set marks a file.
            if (contentDisposition != null)
                if (contentDisposition.DispositionType.Equals("form-data") &&
                        (!string.IsNullOrEmpty(contentDisposition.FileName.Value) || !string.IsNullOrEmpty(contentDisposition.FileNameStar.Value)))
                    return true;
            return false;
        }

        public static bool HasFormDataContentDisposition(ContentDispositionHeaderValue contentDisposition)
        {
            if (contentDisposition != null)
                if (contentDisposition.DispositionType.Equals("form-data") &&
                        string.IsNullOrEmpty(contentDisposition.FileName.Value) && string.IsNullOrEmpty(contentDisposition.FileNameStar.Value))
                    return true;
            return false;
        }

        public static bool HasProperFileType(ContentDispositionHeaderValue contentDisposition)
        {
            if (contentDisposition != null)
            {
                // E.g. "LD900_1.2.3.zip" matches, while "LD900_1.2.zip" and "ld900_1.2.3.zip" do
                // not; only FileName is checked, not FileNameStar.
                Regex rgx = new Regex("^LD900_[0-9]+\\.[0-9]+\\.[0-9]+\\.zip$");
                if (rgx.IsMatch(contentDisposition.FileName.Value))
                    return true;
            }
            return false;
        }
    }
}
