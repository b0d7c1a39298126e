/*
 * Creates a COM object from its ProgID and wraps any failure, including an unrecognised ProgID, in
 * an exception that names the object and keeps only the original message.
 */
namespace Pelbenor.Platform.PayrollExport
{
    using System;

    public static class ComFactory
    {
        public static object Create(string objectName)
        {
            try
            {
                return Activator.CreateInstance(Type.GetTypeFromProgID(objectName));
            }
            catch (Exception e)
            {
                throw new Exception($"Could not create object {objectName}. Error={e.Message}");
            }
        }
    }
}
