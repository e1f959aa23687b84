namespace RiMAP
{
    // The portal's JSON answers, read with Newtonsoft.Json. Member names follow the REST answers;
    // Newtonsoft matches them without regard to case (for example "itemID" fills itemId).

    /// <summary>
    /// The error object that the portal answers in place of a result.
    /// </summary>
    public class PortalError
    {
        public int code;
        public string message;
        public string[] details;
    }

    /// <summary>
    /// Answer of content/users/{user}/{folder}/addItem.
    /// </summary>
    public class AddItemResponse
    {
        public bool success;
        public string id;
        public string folder;
        public PortalError error;
    }

    /// <summary>
    /// Answer of items/{id}/update and items/{id}/protect.
    /// </summary>
    public class UpdateItemResponse
    {
        public bool success;
        public string id;
        public PortalError error;
    }

    /// <summary>
    /// Answer of the admin updateDefinition and addToDefinition operations.
    /// </summary>
    public class UpdateDefinitionResponse
    {
        public bool success;
        public PortalError error;
    }

    /// <summary>
    /// The item that the feature service's uploads/upload answer describes.
    /// </summary>
    public class UploadedItem
    {
        public string itemId;
        public string itemName;
        public string description;
        public long date;
        public bool committed;
    }

    /// <summary>
    /// Answer of the feature service's uploads/upload: the item id feeds applyEdits' editsUploadId.
    /// </summary>
    public class UploadResponse
    {
        public bool success;
        public UploadedItem item;
        public PortalError error;
    }

    /// <summary>
    /// Answer of addItem with a file part (the geodatabase zip): id is the new item's id.
    /// </summary>
    public class UploadFileResponse
    {
        public bool success;
        public string id;
        public string folder;
        public PortalError error;
    }

    /// <summary>
    /// One entry of the publish answer's services array.
    /// </summary>
    public class PublishedService
    {
        public string type;
        public string serviceurl;
        public string encodedServiceURL;
        public string serviceItemId;
        public string jobId;
        public long size;
        public PortalError error;
    }

    /// <summary>
    /// Answer of content/users/{user}/{folder}/publish.
    /// </summary>
    public class PublishItemResponse
    {
        public PublishedService[] services;
    }

    /// <summary>
    /// Answer of items/{id}/status: status is "processing", "partial", "completed" or "failed".
    /// </summary>
    public class JobStatus
    {
        public string Status { get; set; }
        public string StatusMessage { get; set; }
        public string ItemId { get; set; }
    }

    /// <summary>
    /// The folder that createFolder answers.
    /// </summary>
    public class CreatedFolder
    {
        public string username;
        public string id;
        public string title;
    }

    /// <summary>
    /// Answer of content/users/{user}/createFolder.
    /// </summary>
    public class CreateFolderResponse
    {
        public bool success;
        public CreatedFolder folder;
        public PortalError error;
    }

    /// <summary>
    /// Summary of an applyEdits call: true only when every add, update and delete succeeded.
    /// </summary>
    public class ApplyEditsBasicResponse
    {
        public bool success;
    }
}
