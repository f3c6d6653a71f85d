/*
 * Wraps either an X509 certificate or a bare subject string for display; in the subject-only form
 * there is no certificate, so issuer and serial read null and Handle reads zero. A stored subject
 * takes precedence over the certificate's own, and CertificateLabel falls back to the plain
 * subject unless a certificate with a non-empty issuer is present.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace bralafen.Data
{
    public class ClientCertificate
    {
        public X509Certificate2 Certificate { get; private set;  }
        private string subject;

        public ClientCertificate(X509Certificate2 certificate) => Certificate = certificate;

        public ClientCertificate(string subject) => Subject = subject;

        public string Issuer => Certificate?.Issuer;
        public string IssuerCN => Issuer?.CN();
        public string SerialNumber => Certificate?.SerialNumber;
        public string Subject
        {
            get => subject ?? Certificate?.Subject; private set => subject = value;
        }
        public string SubjectCN => Subject?.CN();

        public IntPtr Handle => Certificate?.Handle ?? IntPtr.Zero;

        public string CertificateLabel => (Handle == IntPtr.Zero || string.IsNullOrEmpty(Issuer)) ? Subject : $"{SubjectCN} ({IssuerCN})";

        public override string ToString()
            => $"[ClientCertificate Issuer={Issuer}, SerialNumber={SerialNumber}, Subject={Subject}, "
            + $"Handle={Handle}]";
    }
}
