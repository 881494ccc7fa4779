using System;
using System.Collections.Generic;
using Ralleria.VOCALOID.WebConfig;

namespace Ralleria.VOCALOID.DSE
{
    /// <summary>
    /// A key pair of one service: the account or access key name and its secret.
    /// </summary>
    public class Credential
    {
        public string Name { get; }
        public string Value { get; }

        public Credential(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }

    /// <summary>
    /// Holds the service keys by kind (content server, activation, analytics). The keys come from
    /// the service settings; a kind the settings do not hold has no credential, and the callers
    /// then send no request.
    /// </summary>
    public class DSEManager
    {
        private readonly Dictionary<DSECredentialType, Credential> credentials = new Dictionary<DSECredentialType, Credential>();

        /// <summary>
        /// Reads the keys from the shared service settings. Error when the settings can't be
        /// read; the keys already held stay unchanged then.
        /// </summary>
        public DSEResult Initialize()
        {
            ServiceSettings settings;
            try
            {
                settings = ServiceSettings.Shared;
            }
            catch (Exception)
            {
                return DSEResult.Error;
            }
            return Initialize(settings);
        }

        public DSEResult Initialize(ServiceSettings settings)
        {
            if (settings == null)
            {
                return DSEResult.Error;
            }
            credentials.Clear();
            foreach (DSECredentialType type in Enum.GetValues(typeof(DSECredentialType)))
            {
                if (settings.Credentials.TryGetValue(type.ToString(), out var credential) && credential != null)
                {
                    credentials[type] = new Credential(credential.Name, credential.Value);
                }
            }
            return DSEResult.Successful;
        }

        /// <summary>
        /// Null when no key of that kind is held.
        /// </summary>
        public Credential? GetCredential(DSECredentialType type)
        {
            return credentials.TryGetValue(type, out var credential) ? credential : null;
        }
    }
}
