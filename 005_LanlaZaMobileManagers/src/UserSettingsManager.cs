/*
 * Exposes each value of a UserSettingsRepository as a property. Getters read the repository's
 * current Data, and setters assign to it and immediately persist with Save. Setup must be called
 * with a repository before any member is used. Changing the cutoff period also zeroes both case
 * sync markers, and CutoffDate turns the period into an absolute UTC instant relative to now.
 */
using System;
using LanlaZa.Mobile.Managers.Repositories;
using LanlaZa.Mobile.Managers.Models;
using System.Collections.Generic;
using LanlaZa.Mobile.Managers.Models.User;

namespace LanlaZa.Mobile.Managers
{
    public sealed class UserSettingsManager : ICasesUpdatedAtInfo
    {
        /// <summary>
        /// Shared instance. The constructor is public, so separate instances can still be created,
        /// and each needs its own Setup.
        /// </summary>
        public static readonly UserSettingsManager Instance = new UserSettingsManager();

        private UserSettingsRepository _repository;

        public UserSettingsManager()
        {
        }

        /// <summary>
        /// Replaces the repository reference, so calling it again changes which stored settings
        /// every property reads and writes.
        /// </summary>
        public void Setup(UserSettingsRepository repository)
        {
            _repository = repository;
        }

        /// <summary>
        /// Empties the handler's storage and leaves the repository's Data null.
        /// </summary>
        public void Clear()
        {
            _repository.Clear();
        }

        /// <summary>
        /// Applies the endpoint configuration through the settings object's own Update method, then
        /// persists once.
        /// </summary>
        public void Update(EndpointConfiguration conf)
        {
            _repository.Data.Update(conf);
            _repository.Save();
        }

        public void ResetCutoff()
        {
            // Each assignment goes through its property setter, so this saves twice.
            this.LatestModifiedCaseTicks = 0;
            this.LatestCaseListSyncTicks = 0;
        }

        public void ResetCaseApiEndPoint()
        {
            // Assigning through the property persists the empty list immediately.
            CaseApiEndPoints = new List<DataService> { };
        }

        public List<DataService> CaseApiEndPoints
        {
            get
            {
                return _repository.Data.CaseApiEndPoints;
            }
            set
            {
                _repository.Data.CaseApiEndPoints = value;
                _repository.Save();
            }
        }

        public ServerChoice CaseApiServerChoice
        {
            get
            {
                return _repository.Data.CaseApiServerChoice;
            }
            set
            {
                _repository.Data.CaseApiServerChoice = value;
                _repository.Save();
            }
        }

        public string UserApiEndPoint
        {
            get
            {
                return _repository.Data.UserApiEndPoint;
            }
            set
            {
                _repository.Data.UserApiEndPoint = value;
                _repository.Save();
            }
        }
        public string MetaDataApiEndPoint
        {
            get
            {
                return _repository.Data.MetaDataApiEndPoint;
            }
            set
            {
                _repository.Data.MetaDataApiEndPoint = value;
                _repository.Save();
            }
        }

        public string IdentityApiEndPoint
        {
            get
            {
                return _repository.Data.IdentityApiEndPoint;
            }
            set
            {
                _repository.Data.IdentityApiEndPoint = value;
                _repository.Save();
            }
        }

        public string IntegrationApiEndPoint
        {
            get
            {
                return _repository.Data.IntegrationApiEndPoint;
            }
            set
            {
                _repository.Data.IntegrationApiEndPoint = value;
                _repository.Save();
            }
        }

        public string PushNotificationSubscriptionApiEndPoint
        {
            get
            {
                return _repository.Data.PushNotificationSubscriptionApiEndPoint;
            }
            set
            {
                _repository.Data.PushNotificationSubscriptionApiEndPoint = value;
                _repository.Save();
            }
        }

        public string ResetPasswordWebUrl
        {
            get
            {
                return _repository.Data.ResetPasswordWebUrl;
            }
            set
            {
                _repository.Data.ResetPasswordWebUrl = value;
                _repository.Save();
            }
        }

        public string ClientApplicationId
        {
            get
            {
                return _repository.Data.ClientApplicationId;
            }
            set
            {
                _repository.Data.ClientApplicationId = value;
                _repository.Save();
            }
        }

        public string ClientApplicationSecret
        {
            get
            {
                return _repository.Data.ClientApplicationSecret;
            }
            set
            {
                _repository.Data.ClientApplicationSecret = value;
                _repository.Save();
            }
        }

        public CutOffDate Cutoff
        {
            get
            {
                return _repository.Data.Cutoff;
            }
            set
            {
                // Both markers are reset together with the new period and written in a single
                // Save, so stored markers never outlive the cutoff they were recorded under.
                _repository.Data.LatestModifiedCaseDate = 0;
                _repository.Data.LatestCaseListSyncDate = 0;
                _repository.Data.Cutoff = value;
                _repository.Save();
            }
        }

        public DateTime CutoffDate
        {
            get
            {
                // Recomputed from the current time on every read. TwoWeeks gives now minus 14
                // days, and OneMonth and TwoMonths step back whole calendar months through
                // AddMonths. A Cutoff outside the five listed values throws.
                switch (Cutoff)
                {
                    case CutOffDate.OneWeek:
                        return DateTime.UtcNow.AddDays(-7);
                    case CutOffDate.TwoWeeks:
                        return DateTime.UtcNow.AddDays(-14);
                    case CutOffDate.OneMonth:
                        return DateTime.UtcNow.AddMonths(-1);
                    case CutOffDate.TwoMonths:
                        return DateTime.UtcNow.AddMonths(-2);
                    case CutOffDate.TwoYears:
                        return DateTime.UtcNow.AddYears(-2);
                    default:
                        throw new Exception("Undefined cutoff date");
                }
            }
        }

        /// <summary>
        /// Stored as a long in the LatestModifiedCaseDate field. 0 is the value that ResetCutoff
        /// and the Cutoff setter write.
        /// </summary>
        public long LatestModifiedCaseTicks
        {
            get
            {
                return _repository.Data.LatestModifiedCaseDate;
            }
            set
            {
                _repository.Data.LatestModifiedCaseDate = value;
                _repository.Save();
            }
        }

        public long LatestCaseListSyncTicks
        {
            get
            {
                return _repository.Data.LatestCaseListSyncDate;
            }
            set
            {
                _repository.Data.LatestCaseListSyncDate = value;
                _repository.Save();
            }
        }

        public bool NewInstall
        {
            get
            {
                return _repository.Data.NewInstall;
            }
            set
            {
                _repository.Data.NewInstall = value;
                _repository.Save();
            }
        }

        public bool ShowWelcomeGuide
        {
            get
            {
                return _repository.Data.ShowWelcomeGuide;
            }
            set
            {
                _repository.Data.ShowWelcomeGuide = value;
                _repository.Save();
            }
        }

        public bool IsFirebaseRegistered
        {
            get
            {
                return _repository.Data.IsFirebaseRegistered;
            }
            set
            {
                _repository.Data.IsFirebaseRegistered = value;
                _repository.Save();
            }
        }
    }
}
