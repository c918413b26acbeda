/*
 * Named list types for HL7 segments, fields, sub-fields, components and messages. They add nothing
 * to their base lists, and only the message list is a plain List.
 */
using System.Collections.Generic;


namespace Zentevik.Platform
{
    public class HL7SegmentDefaultList : DefaultList<HL7Segment>
    {
    }

    public class HL7FieldDefaultList : DefaultList<HL7Field>
    {
    }

    public class HL7SubFieldDefaultList : DefaultList<HL7SubField>
    {
    }

    public class HL7ComponentDefaultList : DefaultList<HL7Component>
    {
    }

    public class HL7MessageList : List<HL7Message>
    {
    }
}
