/*
 * Lists the column kinds a data column can have, ranging from scalar values to relations, files
 * and secured text.
 */
namespace VelroLor.DataMaintenance.Interface
{
    using System;

    public enum ColumnDataType
    {
        Boolean,
        Currency,
        Date,
        Decimal,
        Integer,
        Text,
        Timespan,
        Sequence,
        Relation,
        EventRegistration,
        Timestamp,
        ALDENORFile,
        SecuredText
    }
}
