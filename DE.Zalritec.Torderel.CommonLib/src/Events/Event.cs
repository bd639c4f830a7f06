/*
 * Carries one notification message plus the document and client it concerns, tagged with a kind
 * that defaults to Info.
 */
using System;

namespace DE.Zalritec.Torderel.CommonLib.Events {
    public class Event {

        public EventType EventType { get; set; } = EventType.Info;

        public String Message { get; set; }

        public String DocumentName { get; set; }

        public String ClientName { get; set; }

        public String TorderelDocumentId { get; set; }


    }

    public enum EventType {
        ProcessingFinished,
        Info,
        Warning
    }
}
