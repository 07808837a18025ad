/*
 * Models kinds of document change as a class hierarchy, each instance recording whether the change
 * is inline and producing a display label. Subclasses of InlineDocumentModification always pass
 * true to the base constructor, while the others call base() and so get false. The label is the
 * runtime type name with "Modification" removed, and some subclasses append their own value: a
 * direction, security mode, count or format.
 */
using QuameLor.Core;
#nullable disable
namespace QuameLor.Core.DocumentModifications
{
  public abstract class DocumentModification
  {
    /// <summary>
    /// Inline defaults to false, so every subclass that calls base() is non-inline.
    /// </summary>
    public DocumentModification(bool inline = false) => this.Inline = inline;

    /// <summary>
    /// The private setter fixes the flag once construction finishes.
    /// </summary>
    public bool Inline { get; private set; }

    /// <summary>
    /// GetType gives the runtime type, so RotationModification yields "Rotation"; Replace removes
    /// every occurrence, and names without the word stay unchanged.
    /// </summary>
    public override string ToString() => this.GetType().Name.Replace("Modification", string.Empty);
  }

  public abstract class InlineDocumentModification : DocumentModification
  {
    /// <summary>
    /// All inline subclasses pass through here, which is what makes their Inline flag true.
    /// </summary>
    public InlineDocumentModification()
      : base(true)
    {
    }
  }

  public class AddPagesModification : InlineDocumentModification
  {
  }

  public class AddTextModification : InlineDocumentModification
  {
  }

  public class CreateFieldModification : InlineDocumentModification
  {
  }

  public class AddEmptySignatureFieldModification : InlineDocumentModification
  {
  }

  public class ImageAnnotationModification : InlineDocumentModification
  {
  }

  public class MetadataModification : InlineDocumentModification
  {
  }

  public class PortfolioModification : InlineDocumentModification
  {
  }

  public class RemoveAttachmentModification : InlineDocumentModification
  {
  }

  public class RemovePagesModification : InlineDocumentModification
  {
  }

  public class RotationModification : InlineDocumentModification
  {
    public RotationModification.eDirection Direction { get; private set; }

    public RotationModification(RotationModification.eDirection direction) => this.Direction = direction;

    /// <summary>
    /// For example, a rotation built with Right prints "Rotation Right".
    /// </summary>
    public override string ToString() => base.ToString() + " " + this.Direction.ToString();

    public enum eDirection
    {
      Left,
      Right,
    }
  }

  public class SecurityModification : InlineDocumentModification
  {
    public DocumentSecurity.eMode UsedSecurityMode { get; private set; }

    public SecurityModification(DocumentSecurity.eMode usedSecurityMode) => this.UsedSecurityMode = usedSecurityMode;

    /// <summary>
    /// The mode's enum name is wrapped in angle brackets after the label.
    /// </summary>
    public override string ToString() => base.ToString() + " <" + this.UsedSecurityMode.ToString() + ">";
  }

  public class AddAttachmentModification : DocumentModification
  {
    public int Count { get; private set; }

    public AddAttachmentModification(int count)
      : base()
    {
      this.Count = count;
    }

    /// <summary>
    /// With a count of 3 this yields "AddAttachment (3)".
    /// </summary>
    public override string ToString() => string.Format("{0} ({1})", (object) base.ToString(), (object) this.Count);
  }

  public class CompressionModification : DocumentModification
  {
    public CompressionModification()
      : base()
    {
    }
  }

  public class ConversionModification : DocumentModification
  {
    public string Format { get; private set; }

    public ConversionModification(string format)
      : base()
    {
      this.Format = format;
    }

    /// <summary>
    /// The format goes in angle brackets after the label, passed through Util.StringOrEmpty first.
    /// </summary>
    public override string ToString() => base.ToString() + " <" + Util.StringOrEmpty(this.Format) + ">";
  }

  public class OCRModification : DocumentModification
  {
    public OCRModification()
      : base()
    {
    }
  }

  public class RedactionModification : DocumentModification
  {
    public RedactionModification()
      : base()
    {
    }
  }

  public class SignModification : DocumentModification
  {
    public SignModification()
      : base()
    {
    }
  }

  public class SignatureRemoveModification : DocumentModification
  {
    public SignatureRemoveModification()
      : base()
    {
    }
  }

  public class SplitModification : DocumentModification
  {
    public SplitModification()
      : base()
    {
    }
  }

  public class TimestampModification : DocumentModification
  {
    public TimestampModification()
      : base()
    {
    }
  }

  public class Save : DocumentModification
  {
    public Save()
      : base()
    {
    }

    /// <summary>
    /// A fixed suffix follows the name; TempSave does not override this, so it prints "TempSave"
    /// with the same suffix.
    /// </summary>
    public override string ToString() => base.ToString() + " (dočasný)";
  }

  /// <summary>
  /// TempSave inherits the non-inline flag and the suffixed label from Save.
  /// </summary>
  public class TempSave : Save
  {
    public TempSave()
      : base()
    {
    }
  }
}
