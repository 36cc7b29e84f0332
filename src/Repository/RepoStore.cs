/*
 * Creates one database context and hands out repositories that all share it. Each repository is
 * created on first use and then reused, so changes made through different repositories are written
 * together by a single Save. Callers should use the repositories, call Save, then dispose, which
 * also disposes the context.
 */
using System;

namespace Allavo.Bacps.CbsMiddleware.CbsProviderProxy.Repository
{
    public class RepoStore : IDisposable
    {
        private bool _disposed;
        /// <summary>
        /// The only context behind every repository handed out here; this class creates it and
        /// disposes it.
        /// </summary>
        private DAL.T24.T24CbsProviderProxyEntities _context;

        private T24CbsRequestEventRepository _t24RequestEventRepository;
        private T24CbsTransactionProfileRepository _t24TransactionProfileRepository;
        private CbsProxySettingRepository _cbsProxySettingsRepository;

        public RepoStore()
        {
            this._context = new DAL.T24.T24CbsProviderProxyEntities();
        }

        public T24CbsRequestEventRepository T24RequestEventRepository
        {
            get
            {
                // Lazy creation keeps one instance per store, bound to the shared context.
                if (this._t24RequestEventRepository == null)
                {
                    this._t24RequestEventRepository = new T24CbsRequestEventRepository(_context);
                }
                return this._t24RequestEventRepository;
            }
        }

        public T24CbsTransactionProfileRepository T24TransactionProfileRepository
        {
            get
            {
                if (this._t24TransactionProfileRepository == null)
                {
                    this._t24TransactionProfileRepository = new T24CbsTransactionProfileRepository(_context);
                }
                return this._t24TransactionProfileRepository;
            }
        }

        public CbsProxySettingRepository CbsProxySettingsRepository
        {
            get
            {
                if (this._cbsProxySettingsRepository == null)
                {
                    this._cbsProxySettingsRepository = new CbsProxySettingRepository(_context);
                }
                return this._cbsProxySettingsRepository;
            }
        }

        /// <summary>
        /// Writes all pending inserts, updates and deletes from every repository in one SaveChanges
        /// call.
        /// </summary>
        public void Save()
        {
            _context.SaveChanges();
        }

        /// <summary>
        /// The context is disposed only on the first call with disposing set; later calls change
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                if (disposing)
                {
                    _context.Dispose();
                }
            }
            // Set even when disposing is false, so a later call does not dispose the context.
            this._disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


    }
}
