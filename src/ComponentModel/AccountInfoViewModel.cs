/*
 * Persists the signed-in user's session to a small binary file in the application's persistent
 * data directory, and restores it at startup. When the user state changes, a non-null user is
 * written out field by field, and a null user causes the file to be deleted. When the application
 * reaches the Loaded state, the file is read back; it becomes UserData only if its format tag
 * matches and its expiration is still in the future. Every file operation logs its exception
 * instead of letting it escape.
 */
namespace Ixvalin.ComponentModel {
    using EventSystem;
    using UnityEngine;
using System;
using System.IO;

    public sealed class AccountInfoViewModel : ApplicationViewModel {
        /// <summary>
        /// The writer, the delete path and the loader all combine this file name with
        /// Application.persistentDataPath, so they all use the same file.
        /// </summary>
        private const string UserCache = ".userdata";
        /// <summary>
        /// This tag is written first, and on load a file whose first string differs is rejected
        /// before any other field is read.
        /// </summary>
        private const string Version = "1.0";

        [EventCallback(ApplicationCommand.UserSignOut)]
        private void OnSignOut() {
            EventDispatcher.QueueEvent(this, ApplicationEvent.SignOutComplete);
            UserData = null;
        }

        protected override void OnUserStateChanged(WebApi.PrivateUserData user) {
            base.OnUserStateChanged(user);

            var path = Path.Combine(Application.persistentDataPath, UserCache);
            if (user != null) {
                try {
                    using (var stream = File.Open(path, FileMode.Create, FileAccess.Write))
                    using (var writer = new BinaryWriter(stream)) {
                        // The write order here defines the file format, because the loader reads
                        // tag, expiration, token, uuid, name and email in exactly this sequence.
                        writer.Write(Version);
                        // ToBinary stores the ticks together with the DateTime kind, so FromBinary
                        // on load rebuilds the same value.
                        writer.Write(user.expiration.ToBinary());
                        writer.Write(user.token);
                        writer.Write(user.uuid);
                        writer.Write(user.name);
                        writer.Write(user.email);
                    }
                } catch (Exception e) {
                    Debug.LogException(e);
                }
            } else if (File.Exists(path)) {
                try {
                    File.Delete(path);
                } catch (System.IO.IOException e) {
                    Debug.LogException(e);
                }
            }
        }

        protected override void OnApplicationStateChanged(ApplicationState state) {
            base.OnApplicationStateChanged(state);

            switch (state) {
                case ApplicationState.Loaded: {
                        var path = Path.Combine(Application.persistentDataPath, UserCache);
                        if (File.Exists(path)) {
                            try {
                                using (var stream = File.Open(path, FileMode.Open, FileAccess.Read))
                                using (var reader = new BinaryReader(stream)) {
                                    var version = reader.ReadString();
                                    if (version != Version) {
                                        Debug.LogError("Version incompatible");
                                        return;
                                    }
                                    var expiration = DateTime.FromBinary(reader.ReadInt64());
                                    // A negative CompareTo result means the stored expiration is
                                    // earlier than now, so loading stops and UserData stays unset.
                                    if (expiration.CompareTo(DateTime.Now) < 0) {
                                        Debug.LogError("Token expired");
                                        return;
                                    }
                                    UserData = new WebApi.PrivateUserData {
                                        expiration = expiration,
                                        token = reader.ReadString(),
                                        uuid = reader.ReadInt32(),
                                        name = reader.ReadString(),
                                        email = reader.ReadString()
                                    };
                                }
                            } catch (Exception e) {
                                Debug.LogException(e);
                            }
                        }

                    }
                    break;
            }
        }
    }
}
