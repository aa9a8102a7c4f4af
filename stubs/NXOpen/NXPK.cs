// Stand-in for the NX host (NXOpen.dll): the NX–Parasolid wrapper NXPK (the Parasolid entity of an NX object and back,
// Parasolid errors as exceptions), UF_PS_ask_object_of_ps_tag, and the JAM bracket round a direct UF call.
using System;
using NXOpen;
using NXOpen.Utilities;

namespace NXPK
{
    public class PKException : Exception
    {
        public PKException(PK.ERROR.code_t code) : base("Parasolid error " + code) { }

        /// <summary>Throws when the code is not no_errors.</summary>
        public static void TryCreate(PK.ERROR.code_t code)
        {
            if (code != PK.ERROR.code_t.no_errors) throw new PKException(code);
        }
    }

    /// <summary>A Parasolid entity by its tag.</summary>
    public class PKObject
    {
        internal PKObject(int tag) { Tag = tag; }

        public int Tag { get; }

        /// <summary>The NX object of the entity (UF_PS_ask_object_of_ps_tag), or Tag.Null when it is none.</summary>
        public NXOpen.Tag NxTag
        {
            get
            {
                NXOpen.UF.UFSession.GetUFSession().Ps.AskObjectOfPsTag(Tag, out NXOpen.Tag nxTag);
                return nxTag;
            }
        }

        public NXObject NxObejct => NXObjectManager.Get(NxTag) as NXObject;

        /// <summary>The Parasolid entity of an NX body, face or edge.</summary>
        public static PKObject GetPsObject(NXOpen.Tag nxTag) => new PKObject(PK.Tags.Of(NXObjectManager.Get(nxTag)));
    }

    public class Face : PKObject
    {
        private Face(int tag) : base(tag) { }

        public static explicit operator Face(PK.FACE_t face) => new Face(face.tag);
    }

    public class Body : PKObject
    {
        private Body(int tag) : base(tag) { }

        /// <summary>A null body is no body.</summary>
        public static explicit operator Body(PK.BODY_t body) => body.tag == 0 ? null : new Body(body.tag);
    }
}

namespace NXOpen.UF
{
    public partial class UFSession
    {
        public UFPs Ps { get; } = new UFPs();
    }

    public class UFPs
    {
        /// <summary>UF_PS_ask_object_of_ps_tag: 0 and the NX object of a Parasolid entity, or a UF error code when it is no NX object.</summary>
        public int AskObjectOfPsTag(int psTag, out Tag objectId)
        {
            objectId = (PK.Tags.Get(psTag) as NXObject)?.Tag ?? Tag.Null;
            return objectId == Tag.Null ? 1 : 0;
        }
    }
}

namespace NXOpen.Utilities
{
    /// <summary>The bracket NX keeps round a direct UF call from .NET; the stand-in's UF calls need none.</summary>
    public static class JAM
    {
        public static void StartUFCall() { }

        public static void EndUFCall() { }
    }
}
