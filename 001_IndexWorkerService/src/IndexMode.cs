/*
 * Create and AddOrUpdate send files to IndexFile; the three Delete modes remove files from one
 * index.
 */
namespace IndexWorkerService
{
    public enum IndexMode { Create, AddOrUpdate, DeleteFromDocument, DeleteFromMedia, DeleteFromCompressed }
}
