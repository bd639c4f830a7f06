/*
 * Maps a Torderel DocumentInfo onto two storage records. One is a Document entry stamped with the
 * current local time and starting in the Sending state. The other is a DocumentInformation entry
 * that carries the file's id, dates and size.
 */
using System;
using DE.Zalritec.Torderel.TorderelLib.Models;
using DE.Zalritec.Torderel.Storage.Models;

namespace TorderelConnectorService.Extensions;

public static class ConverterExtension
{
    public static DE.Zalritec.Torderel.Storage.Models.Document ToDocument(this DocumentInfo docInfo)
    {
        return new DE.Zalritec.Torderel.Storage.Models.Document
        {
            DocumentName = docInfo.SelectedFilename,
            LastUpdate = DateTime.Now,
            TorderelDocumentId = docInfo.Id,
            TorderelStructureItemId = docInfo.StructureItemId,
            State = DE.Zalritec.Torderel.Storage.Models.DocumentState.Sending,
            LorreTixTag = docInfo.LorreTixCustomerIdentifier
        };
    }

    public static DE.Zalritec.Torderel.Storage.Models.DocumentInformation ToDocumentInformation(this DocumentInfo docInfo)
    {
        return new DE.Zalritec.Torderel.Storage.Models.DocumentInformation
        {
            DocumentName = docInfo.OriginalFilename,
            DocumentFileId = docInfo.DocumentFileId,
            CreationDate = docInfo.CreationDate,
            LastModificationDate = docInfo.LastModificationDate,
            FileSize = docInfo.FileSize
        };

    }
}
