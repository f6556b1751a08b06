using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net;
using XLabs.Ioc;
using Xamarin.Forms;
using RestSharp;
using XLabs.Serialization;
using System.Collections.ObjectModel;
using System.IO;
using Plugin.MediaManager.Abstractions;

namespace IXRIREX
{
    public partial class IxrirexRestClient : IIxrirexRestClient
    {
        public async Task<bool> ReportMedia(string id)
        {
            if (Device.RuntimePlatform.Equals(Device.Android) && Plugin.Connectivity.CrossConnectivity.Current.IsConnected && await Plugin.Connectivity.CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))
            {
                RestRequest restRequest = new RestRequest("/reportmedia");
                restRequest.AddParameter("id", id);

                var response = await EClient.ExecutePostTaskAsync(restRequest);

                if ((int)response.StatusCode == 200)
                {
                    return true;
                } else
                {
                    return false;
                }
            }
            return false;
        }

        public async Task<bool> BlockUser(string id)
        {
            if (Device.RuntimePlatform.Equals(Device.Android) && Plugin.Connectivity.CrossConnectivity.Current.IsConnected && await Plugin.Connectivity.CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))
            {
                RestRequest restRequest = new RestRequest("/blockuser");
                restRequest.AddParameter("id", id);

                var response = await EClient.ExecutePostTaskAsync(restRequest);

                if ((int)response.StatusCode == 200)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return false;
        }

        public async Task<bool> NickNameInUse(string nickname)
        {
            if (Device.RuntimePlatform.Equals(Device.Android) && Plugin.Connectivity.CrossConnectivity.Current.IsConnected && await Plugin.Connectivity.CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))
            {
                RestRequest restRequest = new RestRequest("/nicknameinuse?{\"nickname\":\"" + nickname + "\"}", Method.GET);

                var response = await EClient.ExecuteGetTaskAsync(restRequest);

                return ((int)response.StatusCode != 200 || Resolver.Resolve<IJsonSerializer>().DeserializeFromString<User>(response.Content).Used);
            }
            return true;
        }

        public async Task<string> GetAbsoluteUrl(string url)
        {
            if (Device.RuntimePlatform.Equals(Device.Android) && Plugin.Connectivity.CrossConnectivity.Current.IsConnected && await Plugin.Connectivity.CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))
            {
                RestRequest restRequest = new RestRequest(url.Replace(IxrirexConstants.IXRIREX_API_URL, ""));

                var response = await EClient.ExecuteTaskAsync(restRequest);

                if ((int)response.StatusCode == 200)
                {
                    return response.Content;
                }
                else
                {
                    return url;
                }
            }
            return url;
        }

        public async Task<ObservableCollection<FeedbackQuestion>> GetFeedbackQuestions()
        {

            ObservableCollection<FeedbackQuestion> returnFeedbackQuestions = new ObservableCollection<FeedbackQuestion>();

            if (Device.RuntimePlatform.Equals(Device.Android) && Plugin.Connectivity.CrossConnectivity.Current.IsConnected && await Plugin.Connectivity.CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST))
            {
                RestRequest restRequest = new RestRequest("/feedbackquestion");

                var response = await EClient.ExecuteGetTaskAsync(restRequest);

                if ((int)response.StatusCode == 200)
                {
                    returnFeedbackQuestions = Resolver.Resolve<IJsonSerializer>().DeserializeFromString<ObservableCollection<FeedbackQuestion>>(response.Content);
                }
            }

            return returnFeedbackQuestions;
        }

        public async Task<Feedback> SaveFeedback(Feedback feedback)
        {
            if (Device.RuntimePlatform.Equals(Device.Android) && Plugin.Connectivity.CrossConnectivity.Current.IsConnected && await Plugin.Connectivity.CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))
            {
                IJsonSerializer serializer = Resolver.Resolve<IJsonSerializer>();

                Feedback returnFeedback = new Feedback();

                RestRequest restRequest = new RestRequest("/feedback", Method.POST);

                string json = serializer.SerializeToString(feedback);
                restRequest.AddParameter("application/json", json, ParameterType.RequestBody);

                var response = await EClient.ExecuteTaskAsync(restRequest);

                if ((int)response.StatusCode == 200)
                {
                    returnFeedback = Resolver.Resolve<IJsonSerializer>().DeserializeFromString<Feedback>(response.Content);
                }

                return returnFeedback;
            }
            return new Feedback();
        }

        public async Task<DeviceRegistration> SaveDeviceRegistration(DeviceRegistration device)
        {
            if (Device.RuntimePlatform.Equals(Device.Android) && Plugin.Connectivity.CrossConnectivity.Current.IsConnected && await Plugin.Connectivity.CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))
            {
                IJsonSerializer serializer = Resolver.Resolve<IJsonSerializer>();

                DeviceRegistration returnDeviceResgistration = new DeviceRegistration();

                RestRequest restRequest = new RestRequest("/device", Method.POST);

                string json = serializer.SerializeToString(device);
                restRequest.AddParameter("application/json", json, ParameterType.RequestBody);

                var response = await EClient.ExecuteTaskAsync(restRequest);

                if ((int)response.StatusCode == 200)
                {
                    returnDeviceResgistration = Resolver.Resolve<IJsonSerializer>().DeserializeFromString<DeviceRegistration>(response.Content);
                }

                return returnDeviceResgistration;
            }
            return new DeviceRegistration();
        }

        public async Task<DeviceRegistration> GetDeviceRegistration(DeviceRegistration device)
        {
            if (Device.RuntimePlatform.Equals(Device.Android) && Plugin.Connectivity.CrossConnectivity.Current.IsConnected && await Plugin.Connectivity.CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))
            {
                string json = Resolver.Resolve<IJsonSerializer>().SerializeToString(device);

                RestRequest restRequest = new RestRequest("/device?" + json, Method.GET);

                var response = await EClient.ExecuteGetTaskAsync(restRequest);

                if ((int)response.StatusCode == 200)
                {
                    device = Resolver.Resolve<IJsonSerializer>().DeserializeFromString<DeviceRegistration>(response.Content);
                }

                return device;
            }
            return device;
        }

        public async Task<ImageSource> GetImageSource(string url, string defaultImage)
        {
            if (Device.RuntimePlatform.Equals(Device.Android) && Plugin.Connectivity.CrossConnectivity.Current.IsConnected && await Plugin.Connectivity.CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))
            {
                byte[] bytes = await GetBytes(url);

                if (bytes != null && bytes.Length > 0)
                {
                    MemoryStream stream = new MemoryStream(bytes);
                    return ImageSource.FromStream(() => { return stream; });
                }
                else
                {
                    return ImageSource.FromFile(defaultImage);
                }
            }
            return ImageSource.FromFile(defaultImage); ;
        }

        public async Task<byte[]> GetBytes(string url)
        {
            try
            {
                WebClient client = new WebClient();

                String host = Java.Net.InetAddress.GetByName(IxrirexConstants.IXRIREX_API_HOST).HostAddress; ;
                String header_host = "Host";

                client.Headers["user-agent"] = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; .NET CLR 1.0.3705;)";
                client.Headers[header_host] = host;

                return await client.DownloadDataTaskAsync(url);
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        public IEnumerable<Cookie> GetAllCookies(CookieContainer c)
        {
            System.Collections.Hashtable domains = (System.Collections.Hashtable)c.GetType().GetField("m_domainTable",
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(c);
            foreach (System.Collections.DictionaryEntry item in domains)
            {
                SortedList list = (SortedList)item.Value.GetType().GetField("m_list",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(item.Value);
                foreach (DictionaryEntry cookies in list)
                {
                    CookieCollection cs = (CookieCollection)cookies.Value;
                    foreach (Cookie cookie in cs)
                    {
                        yield return cookie;
                    }
                }
            }
        }

        public void ExpireAllCookies(CookieContainer c)
        {
            System.Collections.Hashtable domains = (System.Collections.Hashtable)c.GetType().GetField("m_domainTable",
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(c);
            foreach (System.Collections.DictionaryEntry item in domains)
            {
                SortedList list = (SortedList)item.Value.GetType().GetField("m_list",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(item.Value);
                foreach (DictionaryEntry cookies in list)
                {
                    CookieCollection cs = (CookieCollection)cookies.Value;
                    foreach (Cookie cookie in cs)
                    {
                        cookie.Expired = true;
                    }
                }
            }
        }

        public async Task<string> SendCode(string phone)
        {
            if (Device.RuntimePlatform.Equals(Device.Android) && Plugin.Connectivity.CrossConnectivity.Current.IsConnected && await Plugin.Connectivity.CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))
            {
                IJsonSerializer serializer = Resolver.Resolve<IJsonSerializer>();

                User user = new User
                {
                    Id = IxrirexConstants.USER_ID,
                    Phone = phone
                };

                string json = serializer.SerializeToString(user);

                RestRequest restRequest = new RestRequest("/twilio", Method.POST);
                restRequest.AddParameter("application/json", json, ParameterType.RequestBody);

                var response = await EClient.ExecuteTaskAsync(restRequest);

                if ((int)response.StatusCode == 200)
                {
                    user = Resolver.Resolve<IJsonSerializer>().DeserializeFromString<User>(response.Content);

                    return user.Code;
                }
                else
                {
                    return "";
                }
            }
            return "";
        }

        public async Task<PlayEvent> Played(PlayEvent play)
        {
            if (Device.RuntimePlatform.Equals(Device.Android) && Plugin.Connectivity.CrossConnectivity.Current.IsConnected && await Plugin.Connectivity.CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))
            {
                if (!string.IsNullOrWhiteSpace(play.MediaId))
                {
                    IJsonSerializer serializer = Resolver.Resolve<IJsonSerializer>();
                    string json = serializer.SerializeToString(play);

                    RestRequest restRequest = new RestRequest("/play", Method.POST);
                    restRequest.AddParameter("application/json", json, ParameterType.RequestBody);

                    var response = await EClient.ExecuteTaskAsync(restRequest);

                    if ((int)response.StatusCode == 200)
                    {
                        return Resolver.Resolve<IJsonSerializer>().DeserializeFromString<PlayEvent>(response.Content);
                    }
                }
            }
            return play;
        }

        public async Task<ObservableCollection<Update>> GetUpdates(string version)
        {
            ObservableCollection<Update> updates = new ObservableCollection<Update>();

            if (Device.RuntimePlatform.Equals(Device.Android) && Plugin.Connectivity.CrossConnectivity.Current.IsConnected && await Plugin.Connectivity.CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))
            {
                RestRequest restRequest = new RestRequest("/updates?{\"version\":\"" + version + "\", \"$sort\":{\"order\":1}}", Method.GET);

                var response = await EClient.ExecuteGetTaskAsync(restRequest);

                if ((int)response.StatusCode == 200)
                {
                    updates = Resolver.Resolve<IJsonSerializer>().DeserializeFromString<ObservableCollection<Update>>(response.Content);
                }
            }

            return updates;
        }

        public async Task<ObservableCollection<FeedItem>> GetHotBeats(long limit = -1, long skip = 0)
        {
            ObservableCollection<FeedItem> liveRemix = new ObservableCollection<FeedItem>();

            if (Device.RuntimePlatform.Equals(Device.Android) && Plugin.Connectivity.CrossConnectivity.Current.IsConnected && await Plugin.Connectivity.CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST))
            {
                string query = "/remix?{\"$populate\":[\"media\",\"stage\",\"preMedia\"],\"$populate_select\":[\"stage\",\"media._id\",\"media.filename\",\"media.original\",\"media.user\",\"preMedia._id\",\"preMedia.filename\",\"preMedia.original\",\"preMedia.user\"],\"offline\":false}";

                if (limit != -1)
                {
                    query = query.Replace("{", "{\"$limit\":\"" + limit + "\",");
                }

                if (skip > 0)
                {
                    query = query.Replace("{", "{\"$skip\":\"" + skip + "\",");
                }

                RestRequest restRequest = new RestRequest(query, Method.GET);

                var response = await EClient.ExecuteGetTaskAsync(restRequest);

                if ((int)response.StatusCode == 200)
                {
                    liveRemix = Resolver.Resolve<IJsonSerializer>().DeserializeFromString<ObservableCollection<FeedItem>>(response.Content);
                }
            }

            return liveRemix;
        }

        // Duplicate copy, kept out: GetTopProducers in IXRIREX/IXRIREX/IxrirexRestClient.cs is built instead.
#if IXRIREX_DUPLICATE_COPY
        public async Task<ObservableCollection<User>> GetTopProducers(long limit = -1, long skip = 0)
        {
            ObservableCollection<User> topproducers = new ObservableCollection<User>();

            if (Device.RuntimePlatform.Equals(Device.Android) && Plugin.Connectivity.CrossConnectivity.Current.IsConnected && await Plugin.Connectivity.CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST))
            {
                string query = "/topproducers?{" +
                "\"$populate\":[\"image\",\"ban\"]," +
                "\"$populate_select\":[\"guid\",\"url\",\"filename\",\"ban._id\",\"ban.id\",\"ban.id2\",\"ban.origin\",\"ban.englishName\",\"ban.italianName\",\"ban.nickName\",\"ban.description\",\"ban.image\",\"ban.image2\",\"ban.image3\",\"ban.image4\",\"ban.imageUrl\",\"ban.commissionCommercial\",\"ban.commissionNonCommercial\",\"ban.status\"]," +
               "\"offline\":false}";

                if (limit != -1)
                {
                    query = query.Replace("{", "{\"$limit\":\"" + limit + "\",");
                }

                if (skip > 0)
                {
                    query = query.Replace("{", "{\"$skip\":\"" + skip + "\",");
                }

                RestRequest restRequest = new RestRequest(query, Method.GET);

                var response = await EClient.ExecuteGetTaskAsync(restRequest);

                if ((int)response.StatusCode == 200)
                {
                    topproducers = Resolver.Resolve<IJsonSerializer>().DeserializeFromString<ObservableCollection<User>>(response.Content);
                }
            }

            return topproducers;
        }
#endif

        public async Task<string> GetSoundFile(FeedItem item)
        {
            if (Device.RuntimePlatform.Equals(Device.Android) && Plugin.Connectivity.CrossConnectivity.Current.IsConnected && await Plugin.Connectivity.CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))
            {
                WebClient client = new WebClient();
                client.DownloadProgressChanged += (sender, e) =>
                {
                    MessagingCenter.Send<MessagingPage, int>(IxrirexConstants.MESSAGE_PAGE, IxrirexConstants.DOWNLOAD_PROGRESS, e.ProgressPercentage);
                };
                client.DownloadFileCompleted += (sender, e) =>
                {
                    MessagingCenter.Send<MessagingPage>(IxrirexConstants.MESSAGE_PAGE, IxrirexConstants.DOWLOAD_COMPLETE);
                };

                string filenameonserver = item?.OriginalMedia?.Stream?.Filename;

                String folderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                String filename = Path.Combine(folderPath, "instrumentally-" + item?.OriginalMedia?.Stream?.Original);

                FileInfo fileInfo = new FileInfo(filename);

                if (fileInfo.Exists && fileInfo.Length > 0)
                {
                    
                    return filename;
                }
                else
                {
                    RestRequest restRequest = new RestRequest("/s3/" + filenameonserver + "?type=streamlink", Method.GET);
                    
                    var response = await EClient.ExecuteGetTaskAsync(restRequest);

                    if ((int)response.StatusCode == 200)
                    {
                        await client.DownloadFileTaskAsync(response.Content.Trim(), filename);
                        return filename;
                    } else
                    {
                        return "";
                    }
                }
            }

            return "";
        }

        public async Task<Project> SaveProject(Project project)
        {
            if (Device.RuntimePlatform.Equals(Device.Android) && Plugin.Connectivity.CrossConnectivity.Current.IsConnected && await Plugin.Connectivity.CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))
            {
                IJsonSerializer serializer = Resolver.Resolve<IJsonSerializer>();

                Project returnProject = new Project();

                RestRequest restRequest = new RestRequest("/project", Method.POST);

                project.Status = true;

                string json = serializer.SerializeToString(project);
                restRequest.AddParameter("application/json", json, ParameterType.RequestBody);

                var response = await EClient.ExecuteTaskAsync(restRequest);

                if ((int)response.StatusCode == 200)
                {
                    returnProject = Resolver.Resolve<IJsonSerializer>().DeserializeFromString<Project>(response.Content);

                    if (project.Parts != null)
                    {
                        //REMOVE EXISTING PARTS
                        foreach (ProjectPart part in project.Parts)
                        {
                            if (part.Type != RecordingType.TempTake && !string.IsNullOrWhiteSpace(part.Id))
                            {
                                await DeleteProjectPart(part);
                            }
                        }

                        //SAVE PROJECT PARTS ON PROJECT
                        ObservableCollection<ProjectPart> parts = new ObservableCollection<ProjectPart>();

                        foreach (ProjectPart part in project.Parts)
                        {
                            if (part.Type != RecordingType.TempTake)
                            {
                                part.Status = true;

                                if (part.Type == RecordingType.VerticalTake)
                                {
                                    part.HasAudio = true;
                                }

                                part.ProjectId = returnProject.Id;

                                part.Id = null;
                                part.Id2 = null;

                                parts.Add(await SaveProjectPart(part));
                            }
                        }
                        returnProject.Parts = parts;
                    }
                }

                return returnProject;
            }
            return new Project();
        }

        public async Task<Project> GetProject(Project project)
        {
            if (Device.RuntimePlatform.Equals(Device.Android) && Plugin.Connectivity.CrossConnectivity.Current.IsConnected && await Plugin.Connectivity.CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))
            {
                string json = Resolver.Resolve<IJsonSerializer>().SerializeToString(project);

                RestRequest restRequest = new RestRequest("/project?" + json, Method.GET);

                var response = await EClient.ExecuteGetTaskAsync(restRequest);

                if ((int)response.StatusCode == 200)
                {
                    project = Resolver.Resolve<IJsonSerializer>().DeserializeFromString<Project>(response.Content);
                }

                return project;
            }
            return project;
        }

        public async Task<ObservableCollection<Project>> GetProjects(string userId, long limit = -1, long skip = 0)
        {
            if (Device.RuntimePlatform.Equals(Device.Android) && Plugin.Connectivity.CrossConnectivity.Current.IsConnected && await Plugin.Connectivity.CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))
            {
                ObservableCollection<Project> projects = new ObservableCollection<Project>();

                RestRequest restRequest = new RestRequest("/project2?{\"createdBy\":\"" + userId + "\",\"limit\":" + limit + ",\"skip\":" + skip + "}", Method.GET);

                var response = await EClient.ExecuteGetTaskAsync(restRequest);

                if ((int)response.StatusCode == 200)
                {
                    projects = Resolver.Resolve<IJsonSerializer>().DeserializeFromString<ObservableCollection<Project>>(response.Content);
                }
                return projects;
            }
            return new ObservableCollection<Project>();
        }

        public async Task<Project> DeleteProject(Project project)
        {
            if (Device.RuntimePlatform.Equals(Device.Android) && Plugin.Connectivity.CrossConnectivity.Current.IsConnected && await Plugin.Connectivity.CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))
            {
                IJsonSerializer serializer = Resolver.Resolve<IJsonSerializer>();

                Project returnProject = new Project();
             
                RestRequest restRequest = new RestRequest("/project", Method.DELETE);

                string json = serializer.SerializeToString(project);
                restRequest.AddParameter("application/json", json, ParameterType.RequestBody);

                var response = await EClient.ExecuteTaskAsync(restRequest);

                if ((int)response.StatusCode == 200)
                {
                    returnProject = Resolver.Resolve<IJsonSerializer>().DeserializeFromString<Project>(response.Content);

                    if (project.Parts != null)
                    {
                        //REMOVE EXISTING PARTS
                        foreach (ProjectPart type in project.Parts)
                        {
                            await DeleteProjectPart(type);
                        }
                    }
                }
                return returnProject;
            }
            return new Project();
        }

        public async Task<ProjectPart> SaveProjectPart(ProjectPart projectPart)
        {
            if (Device.RuntimePlatform.Equals(Device.Android) && Plugin.Connectivity.CrossConnectivity.Current.IsConnected && await Plugin.Connectivity.CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))
            {
                IJsonSerializer serializer = Resolver.Resolve<IJsonSerializer>();

                ProjectPart returnProjectPart = new ProjectPart();

                RestRequest restRequest = new RestRequest("/project-parts", Method.POST);

                string json = serializer.SerializeToString(projectPart);
                restRequest.AddParameter("application/json", json, ParameterType.RequestBody);

                var response = await EClient.ExecuteTaskAsync(restRequest);

                if ((int)response.StatusCode == 200)
                {
                    returnProjectPart = Resolver.Resolve<IJsonSerializer>().DeserializeFromString<ProjectPart>(response.Content);
                }

                return returnProjectPart;
            }
            return new ProjectPart();
        }

        public async Task<ProjectPart> GetProjectPart(ProjectPart projectPart)
        {
            if (Device.RuntimePlatform.Equals(Device.Android) && Plugin.Connectivity.CrossConnectivity.Current.IsConnected && await Plugin.Connectivity.CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))
            {
                string json = Resolver.Resolve<IJsonSerializer>().SerializeToString(projectPart);

                RestRequest restRequest = new RestRequest("/project-parts?" + json, Method.GET);

                var response = await EClient.ExecuteGetTaskAsync(restRequest);

                if ((int)response.StatusCode == 200)
                {
                    projectPart = Resolver.Resolve<IJsonSerializer>().DeserializeFromString<ProjectPart>(response.Content);

                    if(!string.IsNullOrWhiteSpace(projectPart.MediaId))
                    {
                        Media media = await GetMedia(new Media { Id = projectPart.MediaId });
                        projectPart.OriginalFeedItem = media == null ? null : Converter.ToFeedItem(media);
                    }
                }
                return projectPart;
            }
            return projectPart;
        }
    }
}
