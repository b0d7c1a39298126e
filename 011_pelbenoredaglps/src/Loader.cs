namespace pelbenor.edag.lps
{
  using System;
  using System.Xml.Serialization;
  using Ionic.Zip;
  using pelbenor.edag.retur;

  /// <summary>
  /// Contains methods to decode/decompress 
  /// the xml messages stored in the database
  /// </summary>
  public class Loader
  {
    public Loader()
    { }

    /// <summary>
    /// The file name of the entry extracted from the zip stream
    /// in the LoadAttachment(int) method
    /// </summary>
    public string filename { get; set; }
    /// <summary>
    /// This is the deserialized object that holds the message content.
    /// This object has the class type: pelbenor.edag.retur.EDAGTilbakemelding_M
    /// </summary>
    public EDAGTilbakemelding_M edagXml { get; set; }

    /// <summary>
    /// Deserializes the given xml content and stores the result in the "edagXml" property.
    /// </summary>
    /// <param name="attachmentXml">the xml content of the feedback</param>
    /// <returns>returns true/false depending on outcome</returns>
    public bool LoadAttachment(string attachmentXml)
    {
      return deSerializeReturn(attachmentXml);
    }

    /// <summary>
    /// Accepts the attachment ID of a receipt, gets the attached .zip file,
    /// extracts the xml data and decode/decompress the string output.
    /// The result is then deserialized and stored in the "edagXml" property.
    /// </summary>
    public bool LoadAttachment(int receiptID)
    {
      // Every failure in fetching, unpacking or reading the data is reported as false rather than
      // thrown.
      try
      {
        // Retrieve the attachment .zip file:
        byte[] zip = new pelbenor.edag.data.FileData().GetFeedbackData(receiptID);
        // Get the decompressed content
        string strContent = melding.DecompressStream(zip, out string strFilename);
        // The entry name is kept even if deserialization fails afterwards.
        filename = strFilename;
        // serialize
        if (!deSerializeReturn(strContent))
          return false;
      }
      catch (Exception)
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// This always returns true; any exception from the helper passes to the caller, which in
    /// LoadAttachment(int) is turned into false.
    /// </summary>
    private bool deSerializeReturn(string content)
    {
      // The property is overwritten on every call, replacing any earlier message.
      edagXml = DeserializationHelper.deSerializeReturn(content);
      return true;
    }

  }
}
