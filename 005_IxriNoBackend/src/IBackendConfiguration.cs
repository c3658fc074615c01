/*
 * Supplies the base address of the backend.
 */
using System;
using System.Net.Http;
using IxriNo.Backend.Packages;

namespace IxriNo.Backend
{
    public interface IBackendConfiguration
    {
        Uri BackendUri { get; }
    }
}
