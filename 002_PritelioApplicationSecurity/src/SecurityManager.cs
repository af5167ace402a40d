/*
 * Looks for an installed hardware license key that can run the configured product, keeps the first
 * one that matches, and answers license questions through it. CanRunProduct must succeed first,
 * because it stores the matched key in the hasp field that IsModuleLicensed, SecurityId and
 * Dispose all rely on. Until then, IsModuleLicensed returns false and SecurityId throws.
 */
using System;
using CopyProtection;
using System.Collections.Generic;
using System.IO;
using Pritelio.Atlanta;

namespace Pritelio.Application.Security
{
    public class SecurityManager : IDisposable
    {
        private IHasp hasp;
        private readonly AladdinAuthorizationValues authorizationValues;
        private readonly HaspQuestioner haspQuestioner;

        public SecurityManager(HaspQuestioner haspQuestioner, AladdinAuthorizationValues authorizationValues)
        {
            this.haspQuestioner = haspQuestioner;
            this.authorizationValues = authorizationValues;
        }

        ~SecurityManager()
        {
            Dispose(false);
        }

        /// <summary>
        /// Each read builds a new configuration object for nethasp.ini in the common application
        /// data folder.
        /// </summary>
        public static IConfigurationFile DefaultNetHaspConfigurationFile
        {
            get
            {
                var appDataFolder = new Program.ApplicationDataFolder();
                return new ConfigurationFile(new FileInfo(Path.Combine(appDataFolder.CommonApplicationData.FullName, "nethasp.ini")));
            }
        }

        /// <summary>
        /// Returns the first key whose CanRunProduct check passes, and the caller then owns it.
        /// Rejected keys are disposed in the finally block, even if enumeration or a check throws
        /// partway through. Returns null on Mono or when no key matches.
        /// </summary>
        private IHasp InstalledHasp(LeveledProduct productNumber)
        {
            if (IsRunningOnMono())
            {
                return null;
            }

            var disposeHasps = new List<IHasp>();

            try
            {
                foreach (var haspKey in haspQuestioner.AllInstalled())
                {
                    if (haspKey.CanRunProduct(productNumber))
                    {
                        return haspKey;
                    }

                    disposeHasps.Add(haspKey);
                }
            }
            finally
            {
                foreach (var haspKey in disposeHasps)
                {
                    haspKey.Dispose();
                }
            }

            return null;
        }

        /// <summary>
        /// Detects Mono by whether the Mono.Runtime type can be resolved.
        /// </summary>
        private static bool IsRunningOnMono()
        {
            var monoRuntimeType = Type.GetType("Mono.Runtime");
            return monoRuntimeType != null;
        }

        public bool CanRunProduct()
        {
            try
            {
                // Once a key is stored, it is reused and the installed keys are not enumerated
                // again.
                if (hasp != null)
                {
                    return hasp.CanRunProduct(authorizationValues.ProductNumber);
                }

                var installedHasp = InstalledHasp(authorizationValues.ProductNumber);
                if (installedHasp != null)
                {
                    // Stored here so that later option and ID queries use this key, and Dispose
                    // releases it.
                    hasp = installedHasp;
                    return true;
                }
            }
            catch (BadImageFormatException)
            {
                // This seems to occur when running on Mono.
            }

            return false;
        }

        public bool IsModuleLicensed(ProductOptions option)
        {
            try
            {
                if (hasp != null)
                {
                    return hasp.IsOptionOn(option);
                }
            }
            catch (HaspProgrammingException)
            {
                return false;
            }

            return false;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The finalizer path passes false and does nothing, so the key is released only by an
        /// explicit Dispose.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && hasp != null)
            {
                hasp.Dispose();
                hasp = null;
            }
        }

        public string SecurityId
        {
            get
            {
                // Stays null until CanRunProduct finds a key, and becomes null again after
                // Dispose.
                if (hasp == null)
                {
                    throw new InvalidOperationException("Cannot query security ID, call CanRunProductAndLevel first");
                }

                return hasp.SecurityId;
            }
        }
    }
}
