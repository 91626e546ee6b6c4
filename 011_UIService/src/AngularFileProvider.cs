/*
 * Serves a single-page web app from one physical folder while keeping API routes out of it: paths
 * under "/api/" are reported as missing, dotless paths act as the root directory, and any path
 * ending in "/index.html" resolves to the root index.html, so deep client routes load the app.
 */
using System;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.FileProviders.Physical;
using Microsoft.Extensions.Primitives;

namespace UIService
{
    public class AngularFileProvider : IFileProvider
    {
        private readonly PhysicalFileProvider provider;
        private readonly IDirectoryContents angularRoot;
        private readonly IFileInfo angularMain;

        public AngularFileProvider(string directory)
        {
            provider = new PhysicalFileProvider(directory);
            angularRoot = provider.GetDirectoryContents("/");
            angularMain = provider.GetFileInfo("index.html");
        }

        public IDirectoryContents GetDirectoryContents(string subpath)
        {
            // E.g. "/status/gnss" has no dot, so it is treated as a directory holding the root
            // contents, while "/main.js" returns not-found.
            if (subpath.StartsWith("/api/") || subpath.Contains("."))
            {
                return new NotFoundDirectoryContents();
            }

            return angularRoot;
        }

        public IFileInfo GetFileInfo(string subpath)
        {
            if (subpath.StartsWith("/api/"))
            {
                return new NotFoundFileInfo(subpath);
            }

            if (subpath.EndsWith("/index.html"))
            {
                return angularMain;
            }

            return provider.GetFileInfo(subpath);
        }

        public IChangeToken Watch(string filter)
        {
            return provider.Watch(filter);
        }
    }
}
